// Stand-in for the Google Play Games service: its server, kept as JSON files in the folder the
// setting PLAYGAMES_FOLDER names (default "PlayGames" in the working folder), so that several
// runs of the game share it as phones share the service: players/<name>.json holds a player's
// achievements, best scores, dismissed matches and the matches it has seen; matches/match-<n>.json holds one match.
// Files are read fresh for every operation and written whole (temp file, then moved into place).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames
{
    internal class PlayerRecord
    {
        public string Name { get; set; }
        public Dictionary<string, AchievementRecord> Achievements { get; set; } = new Dictionary<string, AchievementRecord>();
        public Dictionary<string, long> Scores { get; set; } = new Dictionary<string, long>();
        public List<string> DismissedMatches { get; set; } = new List<string>();
        // The version of each of the player's matches, and their status in it, when last looked at
        public Dictionary<string, SeenRecord> Seen { get; set; } = new Dictionary<string, SeenRecord>();
    }

    internal class SeenRecord
    {
        public uint Version { get; set; }
        public Participant.ParticipantStatus Status { get; set; }
    }

    internal class AchievementRecord
    {
        public double Progress { get; set; }
        public int Steps { get; set; }
    }

    internal class ParticipantRecord
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Participant.ParticipantStatus Status { get; set; }
    }

    internal class MatchRecord
    {
        public string Id { get; set; }
        public uint Variant { get; set; }
        public uint Version { get; set; } = 1;
        public TurnBasedMatch.MatchStatus Status { get; set; }
        public byte[] Data { get; set; } = new byte[0];
        public List<ParticipantRecord> Participants { get; set; } = new List<ParticipantRecord>();
        public int OpenSlots { get; set; }
        // The participant whose turn it is; null while the open slot has it
        public string TurnParticipantId { get; set; }
        // The player who made the last change
        public string ChangedBy { get; set; }
        public bool Rematched { get; set; }
        public Dictionary<string, MatchOutcome.ParticipantResult> Results { get; set; } = new Dictionary<string, MatchOutcome.ParticipantResult>();

        public ParticipantRecord Find(string playerName)
        {
            return Participants.Find(p => p.Name == playerName);
        }

        public int Number()
        {
            return int.Parse(Id.Substring(MatchPrefix.Length));
        }

        public const string MatchPrefix = "match-";
    }

    internal static class PlayGamesStore
    {
        private static JsonSerializerOptions sOptions;

        private static JsonSerializerOptions Options
        {
            get
            {
                if (sOptions == null)
                    sOptions = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
                return sOptions;
            }
        }

        public static string Folder { get { return Environment.GetEnvironmentVariable("PLAYGAMES_FOLDER") ?? "PlayGames"; } }

        // A new record when the player has none
        public static PlayerRecord LoadPlayer(string name)
        {
            return Load<PlayerRecord>(FilePath("players", name)) ?? new PlayerRecord { Name = name };
        }

        public static void SavePlayer(PlayerRecord player)
        {
            Save(FilePath("players", player.Name), player, true);
        }

        // Every player known to the folder, by name
        public static List<PlayerRecord> LoadPlayers()
        {
            return LoadAll<PlayerRecord>("players").OrderBy(p => p.Name, StringComparer.Ordinal).ToList();
        }

        public static MatchRecord LoadMatch(string id)
        {
            return string.IsNullOrEmpty(id) ? null : Load<MatchRecord>(FilePath("matches", id));
        }

        // Every match, oldest first
        public static List<MatchRecord> LoadMatches()
        {
            return LoadAll<MatchRecord>("matches").OrderBy(m => m.Number()).ToList();
        }

        public static void SaveMatch(MatchRecord match)
        {
            Save(FilePath("matches", match.Id), match, true);
        }

        // Stores a new match under the next free id, which it sets
        public static void CreateMatch(MatchRecord match)
        {
            int number = LoadMatches().Select(m => m.Number()).DefaultIfEmpty(0).Max() + 1;
            while (true)
            {
                match.Id = MatchRecord.MatchPrefix + number;
                try
                {
                    Save(FilePath("matches", match.Id), match, false);
                    return;
                }
                catch (IOException) when (File.Exists(FilePath("matches", match.Id)))
                {
                    number++; // another run took this id meanwhile
                }
            }
        }

        private static string FilePath(string kind, string name)
        {
            return Path.Combine(Folder, kind, name + ".json");
        }

        private static IEnumerable<T> LoadAll<T>(string kind) where T : class
        {
            string folder = Path.Combine(Folder, kind);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Select(Load<T>).Where(r => r != null) : new T[0];
        }

        private static T Load<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) : null;
        }

        private static void Save<T>(string path, T value, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(value, Options));
            try
            {
                File.Move(temp, path, overwrite);
            }
            finally
            {
                File.Delete(temp);
            }
        }
    }
}
