// Stand-in for the Google Play Games service: sign-in, achievements, leaderboards and the
// turn-based client, over the shared files of PlayGamesStore. Settings (environment variables,
// read when used): PLAYGAMES_FOLDER, the state folder (default "PlayGames" in the working folder);
// PLAYGAMES_PLAYER, the local player's name (default "Player"); PLAYGAMES_SIGNIN_FAILS, "1" makes
// every sign-in fail. Every answer comes on the next frame through a hidden behaviour, which also
// polls the folder once a simulated second and tells the configured delegates about other
// players' changes to the signed-in player's matches since the player last looked (kept in the
// player's file, so what happened while the app was closed is told at the next start).
// The "UIs" print what they would show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        private static PlayGamesClientConfiguration sConfiguration;
        private static PlayGamesPlatform sInstance;
        private static PlayGamesHelper sHelper;

        private string mUserName; // null while signed out
        private string mDefaultLeaderboard = string.Empty;

        private PlayGamesPlatform()
        {
            TurnBased = new TurnBasedClient(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (sInstance == null)
                    sInstance = new PlayGamesPlatform();
                return sInstance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            sConfiguration = configuration;
        }

        // Makes this the platform of Social and starts the hidden behaviour
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            if (sHelper == null)
                sHelper = new GameObject("PlayGamesHelper").AddComponent<PlayGamesHelper>();
            return Instance;
        }

        public TurnBasedClient TurnBased { get; private set; }

        public ILocalUser localUser { get { return this; } }

        public bool authenticated { get { return mUserName != null; } }

        public string userName { get { return mUserName ?? string.Empty; } }

        public void SetDefaultLeaderboardForUI(string leaderboardId)
        {
            mDefaultLeaderboard = leaderboardId ?? string.Empty;
        }

        public void Authenticate(Action<bool> callback)
        {
            Authenticate(callback, false);
        }

        // Silent or not, signs in as PLAYGAMES_PLAYER unless PLAYGAMES_SIGNIN_FAILS is "1"
        public void Authenticate(Action<bool> callback, bool silent)
        {
            Deliver(() =>
            {
                bool success = Environment.GetEnvironmentVariable("PLAYGAMES_SIGNIN_FAILS") != "1";
                if (success)
                {
                    string name = Environment.GetEnvironmentVariable("PLAYGAMES_PLAYER");
                    mUserName = string.IsNullOrEmpty(name) ? "Player" : name;
                    PlayGamesStore.SavePlayer(PlayGamesStore.LoadPlayer(mUserName)); // creates the player's file if missing
                }
                callback(success);
            });
        }

        public void SignOut()
        {
            mUserName = null;
        }

        public Achievement GetAchievement(string achievementId)
        {
            AchievementRecord record;
            if (mUserName == null || !PlayGamesStore.LoadPlayer(mUserName).Achievements.TryGetValue(achievementId, out record))
                return new Achievement(false);
            return new Achievement(record.Progress >= 100);
        }

        // Keeps the highest progress; 100 or more unlocks
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            UpdatePlayer(p => AchievementOf(p, achievementID).Progress = Math.Max(AchievementOf(p, achievementID).Progress, progress), callback);
        }

        // Raises the steps to at least the total; the step totals are not known here, so steps never unlock
        public void SetStepsAtLeast(string achievementId, int steps, Action<bool> callback)
        {
            UpdatePlayer(p => AchievementOf(p, achievementId).Steps = Math.Max(AchievementOf(p, achievementId).Steps, steps), callback);
        }

        // Keeps the best (highest) score of each board
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            UpdatePlayer(p => p.Scores[board] = Math.Max(score, p.Scores.GetValueOrDefault(board, long.MinValue)), callback);
        }

        private static AchievementRecord AchievementOf(PlayerRecord player, string achievementId)
        {
            if (!player.Achievements.ContainsKey(achievementId))
                player.Achievements[achievementId] = new AchievementRecord();
            return player.Achievements[achievementId];
        }

        // Changes the signed-in player's record; answers false while signed out
        private void UpdatePlayer(Action<PlayerRecord> update, Action<bool> callback)
        {
            bool success = mUserName != null;
            if (success)
            {
                PlayerRecord player = PlayGamesStore.LoadPlayer(mUserName);
                update(player);
                PlayGamesStore.SavePlayer(player);
            }
            Deliver(() => callback(success));
        }

        public void ShowAchievementsUI()
        {
            Dictionary<string, AchievementRecord> achievements = mUserName == null ? new Dictionary<string, AchievementRecord>() :
                PlayGamesStore.LoadPlayer(mUserName).Achievements;
            if (achievements.Count == 0)
                Engine.Print("Play Games achievements: none reported");
            foreach (var pair in achievements.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                string state = pair.Value.Progress >= 100 ? "unlocked" : pair.Value.Steps > 0 ? pair.Value.Steps + " steps" : pair.Value.Progress + "%";
                Engine.Print("Play Games achievement " + pair.Key + ": " + state);
            }
        }

        // The default board's scores of every player in the folder, best first
        public void ShowLeaderboardUI()
        {
            string board = mDefaultLeaderboard;
            List<PlayerRecord> players = PlayGamesStore.LoadPlayers().Where(p => p.Scores.ContainsKey(board))
                .OrderByDescending(p => p.Scores[board]).ThenBy(p => p.Name, StringComparer.Ordinal).ToList();
            if (players.Count == 0)
                Engine.Print("Play Games leaderboard " + board + ": no scores");
            for (int i = 0; i < players.Count; i++)
            {
                Engine.Print("Play Games leaderboard " + board + " #" + (i + 1) + ": " + players[i].Name + " " + players[i].Scores[board]);
            }
        }

        // Runs the action on the next frame, as a coroutine of the hidden behaviour (so Activate() must come first)
        internal void Deliver(Action action)
        {
            sHelper.StartCoroutine(NextFrame(action));
        }

        private static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }

        // Tells the delegates about the player's matches that another player changed since the
        // player last looked (in this run or an earlier one, as notifications wait on a phone)
        internal void LookAtMatches()
        {
            string me = mUserName;
            if (me == null)
                return;
            PlayerRecord player = PlayGamesStore.LoadPlayer(me);
            var changed = new List<MatchRecord>();
            foreach (MatchRecord record in PlayGamesStore.LoadMatches())
            {
                if (TurnBasedClient.Visible(record, player) == null)
                    continue;
                SeenRecord seen;
                if (!player.Seen.TryGetValue(record.Id, out seen) || seen.Version != record.Version)
                    changed.Add(record);
            }
            if (changed.Count == 0)
                return;

            var before = new Dictionary<string, SeenRecord>(player.Seen);
            foreach (MatchRecord record in changed)
            {
                player.Seen[record.Id] = new SeenRecord { Version = record.Version, Status = record.Find(me).Status };
            }
            PlayGamesStore.SavePlayer(player);

            foreach (MatchRecord record in changed)
            {
                Participant.ParticipantStatus status = record.Find(me).Status;
                if (sConfiguration == null || record.ChangedBy == me || status == Participant.ParticipantStatus.NotInvitedYet)
                    continue;

                var match = new TurnBasedMatch(record, me);
                SeenRecord seen;
                if (status == Participant.ParticipantStatus.Invited && (!before.TryGetValue(record.Id, out seen) || seen.Status != Participant.ParticipantStatus.Invited))
                {
                    if (sConfiguration.InvitationDelegate != null)
                        sConfiguration.InvitationDelegate(new Invitation(match, match.Participants.Find(p => p.DisplayName == record.ChangedBy)), false);
                }
                else if (sConfiguration.MatchDelegate != null)
                {
                    sConfiguration.MatchDelegate(match, false);
                }
            }
        }
    }

    // The hidden behaviour: runs the answers' coroutines and polls for other players' changes
    internal class PlayGamesHelper : MonoBehaviour
    {
        private float mNextPoll;

        private void Update()
        {
            if (Engine.Time >= mNextPoll)
            {
                mNextPoll = Engine.Time + 1f;
                PlayGamesPlatform.Instance.LookAtMatches();
            }
        }
    }
}
