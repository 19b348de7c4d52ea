using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames.BasicApi.Multiplayer;

/// <summary>
/// Manager for saving and loading local and online games.
/// </summary>
public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// The acess key to the last assigned match ID, to avoid repeats.
    /// </summary>
    private const string sIdKey = "OnId";
    /// <summary>
    /// The access key to local game IDs, which are stored as a list of ints.
    /// </summary>
    private const string sLocalSavedIdsKey = "LocalSaveIds";
    /// <summary>
    /// The access key to local game data, which are stored as lists of ints.
    /// </summary>
    private const string sLocalGameDataKey = "LD{0}";
    /// <summary>
    /// The access key to local game name data, which are stored as lists of strings.
    /// </summary>
    private const string sLocalGameNamesKey = "LN{0}";
    /// <summary>
    /// The access key to online game IDs, which are stored as a list of strings.
    /// </summary>
    private const string sOnlineSavedIdsKey = "OnlineSaveIds";
    /// <summary>
    /// The access key to stat data, which is stored as a list of ints.
    /// </summary>
    private const string sStatisticsKey = "ST{0}";

    /// <summary>
    /// The Scorecard manager containing the data to save and load.
    /// </summary>
    [SerializeField]
    private Scorecard mScorecardSetup;
    /// <summary>
    /// The Main Menu manager to update when a game is saved or removed.
    /// </summary>
    [SerializeField]
    private MainMenu mMainMenuSetup;

    /// <summary>
    /// The Scorecard instance used to save and load game data.
    /// </summary>
    private static Scorecard sScorecard;
    /// <summary>
    /// The Main Menu instance to update when a game is saved or removed.
    /// </summary>
    private static MainMenu sMainMenu;
    /// <summary>
    /// The last assigned online game ID.
    /// </summary>
    private static int sOnId;

    /// <summary>
    /// The current local saved games, keyed with their save ID.
    /// </summary>
    private static Dictionary<int, int> sLocalSavedGameIds = new Dictionary<int, int>();
    /// <summary>
    /// The current online saved games, represented by a list of match IDs.
    /// </summary>
    private static List<string> sOnlineSavedGameIds = new List<string>();
    /// <summary>
    /// Stores what the current match ID needed to check is at, so we iterate through the list and not keep duplicates.
    /// </summary>
    private static string sCurrentInvalidIdCheck = string.Empty;

	// Grab setup references.
	private void Awake()
    {
        // Copies the inspector references into statics so the static methods can reach them. Awake
        // runs before Start, so sMainMenu is set before Start uses it.
        sScorecard = mScorecardSetup;
        sMainMenu = mMainMenuSetup;
    }

    // Does general setup and loads available saved games so they can appear in the main menu.
	private void Start()
    {
        // Restores the counter so AssignId keeps counting from the last stored value across
        // sessions.
        sOnId = PlayerPrefs.GetInt(sIdKey, 0);
        if(PlayerPrefs.HasKey(sLocalSavedIdsKey))
        {
            int[] savedIds = PlayerPrefsX.GetIntArray(sLocalSavedIdsKey);
            for (int i = 0; i < savedIds.Length; ++i)
            {
                // The dictionary maps each ID to itself and is used as a set of known local IDs.
                sLocalSavedGameIds[savedIds[i]] = savedIds[i];
                string[] names = PlayerPrefsX.GetStringArray(string.Format(sLocalGameNamesKey, savedIds[i]));
                // Requires the names array to have at least five entries. The fifth entry "0"
                // marks a Singleplayer game, and any other value marks PassAndPlay.
                sMainMenu.AddSavedGame(savedIds[i], names[4] == "0" ? Scorecard.GameType.Singleplayer : Scorecard.GameType.PassAndPlay, names);
            }
        }
        if(PlayerPrefs.HasKey(sOnlineSavedIdsKey))
        {
            sOnlineSavedGameIds.AddRange(PlayerPrefsX.GetStringArray(sOnlineSavedIdsKey));
        }
    }

    /// <summary>
    /// Assigns a new match ID.
    /// </summary>
    /// <returns>An unused ID.</returns>
    public static int AssignId()
    {
        // Pre-increment, so with no stored value the first ID handed out is 1. The new value is
        // stored in PlayerPrefs but not flushed to disk here.
        int id = ++sOnId;
        PlayerPrefs.SetInt(sIdKey, id);
        return id;
    }

    /// <summary>
    /// Helper method for saving statistical data, used by both local and online saving.
    /// </summary>
    /// <param name="statistics">The data to save.</param>
    /// <param name="matchId">The online match ID to use as part of the access key, optional.</param>
    /// <param name="localId">The local game ID to use as part of the access key, optional.</param>
    private static void SaveStatistics(Scorecard.GameStatistics statistics, string matchId, int localId)
    {
        // A non-empty match ID becomes the key suffix, otherwise the local ID is used. For
        // example, local ID 7 gives "ST7" and match "abc" gives "STabc".
        PlayerPrefsX.SetIntArray(string.Format(sStatisticsKey, !string.IsNullOrEmpty(matchId) ? matchId : localId.ToString()), statistics.GetSaveArray());
    }

    /// <summary>
    /// Handles the core save process for online games.
    /// </summary>
    /// <param name="matchId">The ID of the match to save.</param>
    /// <param name="data">The data to save.</param>
    /// <param name="statistics">The statistics to save.</param>
    public static void SaveOnlineGame(string matchId, int[] data, Scorecard.GameStatistics statistics)
    {
        // The match ID itself is the PlayerPrefs key for the game data.
        PlayerPrefsX.SetIntArray(matchId, data);
        SaveStatistics(statistics, matchId, 0);
        // The ID list is rewritten only when the match is new, which keeps it free of duplicates.
        if (!sOnlineSavedGameIds.Contains(matchId))
        {
            sOnlineSavedGameIds.Add(matchId);
            PlayerPrefsX.SetStringArray(sOnlineSavedIdsKey, sOnlineSavedGameIds.ToArray());
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Handles deletion of an online match.
    /// </summary>
    /// <param name="matchId">The ID of the match to delete the data for.</param>
    public static void RemoveOnlineSavedGame(string matchId)
    {
        // Nothing is deleted, including the entry in the ID list, unless game data is stored under
        // this match ID.
        if (PlayerPrefs.HasKey(matchId))
        {
            PlayerPrefs.DeleteKey(matchId);
            PlayerPrefs.DeleteKey(string.Format(sStatisticsKey, matchId));
            sOnlineSavedGameIds.Remove(matchId);
            PlayerPrefsX.SetStringArray(sOnlineSavedIdsKey, sOnlineSavedGameIds.ToArray());
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Handles loading of an online game.
    /// </summary>
    /// <param name="matchId">The ID of the match to load.</param>
    /// <param name="matchData">Raw data provided by Google Play.</param>
    public static void LoadOnlineSavedGame(string matchId, byte[] matchData)
    {
        string statisticsKey = string.Format(sStatisticsKey, matchId);
        int[] matchDeviceData = null;
        int[] matchDeviceStatistics = null;
        if(PlayerPrefs.HasKey(matchId))
        {
            matchDeviceData = PlayerPrefsX.GetIntArray(matchId);
        }
        if(PlayerPrefs.HasKey(statisticsKey))
        {
            matchDeviceStatistics = PlayerPrefsX.GetIntArray(statisticsKey);
        }
        // matchDeviceData is null when nothing is stored for this match on the device.
        sScorecard.LoadOnlineMatchData(matchData, matchDeviceData);
        if (matchDeviceStatistics != null)
        {
            sScorecard.DeviceStatistics.LoadFromArray(matchDeviceStatistics);
        }
    }

    /// <summary>
    /// Attempts to find an invalid save, and if it finds one, it deletes it on an update.
    /// </summary>
    public static void TryRemovingInvalidSave()
    {
        // Only one validity check runs at a time: a non-empty sCurrentInvalidIdCheck means a
        // request is still pending, and it is cleared only in InvalidSaveCheck, so further calls
        // return early until that callback runs.
        if(!OnlineManager.Instance.Authenticated || sCurrentInvalidIdCheck != string.Empty)
        {
            return;
        }

        int currentCount = sOnlineSavedGameIds.Count;
        if (currentCount > 0)
        {
            // The integer Random.Range excludes its upper bound, so the index is always between 0
            // and currentCount - 1. One random saved match is checked per call rather than the
            // whole list.
            sCurrentInvalidIdCheck = sOnlineSavedGameIds[Random.Range(0, currentCount)];
            OnlineManager.Instance.GetMatch(sCurrentInvalidIdCheck, InvalidSaveCheck);
        }
    }

    /// <summary>
    /// The response handler to a match request needed for invalidity checking.
    /// </summary>
    /// <param name="match">No data if the match is invalid</param>
    private static void InvalidSaveCheck(TurnBasedMatch match)
    {
        // A null match or any status other than Active or AutoMatching deletes the local copy of
        // that match.
        if(match == null || (match.Status != TurnBasedMatch.MatchStatus.Active && match.Status != TurnBasedMatch.MatchStatus.AutoMatching))
        {
            RemoveOnlineSavedGame(sCurrentInvalidIdCheck);
        }
        // Cleared after any removal so the next TryRemovingInvalidSave call can start a new check.
        sCurrentInvalidIdCheck = string.Empty;
    }

    /// <summary>
    /// Handles the core save process for local games.
    /// </summary>
    /// <param name="id">The ID of the match to save.</param>
    /// <param name="data">The data to save.</param>
    /// <param name="names">Additional data for setting up the main menu.</param>
    /// <param name="statistics">The statistics to save.</param>
    public static void SaveLocalGame(int id, int[] data, string[] names, Scorecard.GameStatistics statistics)
    {
        // Only the first save of an ID registers it, rewrites the stored ID list and adds a main
        // menu entry. Later saves just overwrite the data.
        if(!sLocalSavedGameIds.ContainsKey(id))
        {
            sLocalSavedGameIds[id] = id;
            int[] savedIds = new int[sLocalSavedGameIds.Count];
            sLocalSavedGameIds.Values.CopyTo(savedIds, 0);
            PlayerPrefsX.SetIntArray(sLocalSavedIdsKey, savedIds);
            sMainMenu.AddSavedGame(id, names[4] == "0" ? Scorecard.GameType.Singleplayer : Scorecard.GameType.PassAndPlay, names);
        }
        PlayerPrefsX.SetIntArray(string.Format(sLocalGameDataKey, id), data);
        PlayerPrefsX.SetStringArray(string.Format(sLocalGameNamesKey, id), names);
        // A null match ID makes the statistics key use the local ID.
        SaveStatistics(statistics, null, id);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Handles deletion of a local match.
    /// </summary>
    /// <param name="saveId">The ID of the match to delete the data for.</param>
    public static void RemoveLocalSavedGame(int saveId)
    {
        // The menu entry is removed even if the ID is not tracked in the saved list.
        sMainMenu.RemoveSavedGame(saveId);
        if (!sLocalSavedGameIds.ContainsKey(saveId))
        {
            return;
        }

        sLocalSavedGameIds.Remove(saveId);
        int[] savedIds = new int[sLocalSavedGameIds.Count];
        sLocalSavedGameIds.Values.CopyTo(savedIds, 0);
        PlayerPrefsX.SetIntArray(sLocalSavedIdsKey, savedIds);
        PlayerPrefs.DeleteKey(string.Format(sLocalGameDataKey, saveId));
        PlayerPrefs.DeleteKey(string.Format(sLocalGameNamesKey, saveId));
        PlayerPrefs.DeleteKey(string.Format(sStatisticsKey, saveId));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Handles loading of a local game.
    /// </summary>
    /// <param name="saveId">The ID of the match to load.</param>
    public static void LoadLocalSavedGame(int saveId)
    {
        string deviceDataKey = string.Format(sLocalGameDataKey, saveId);
        string matchNamesKey = string.Format(sLocalGameNamesKey, saveId);
        string statisticsKey = string.Format(sStatisticsKey, saveId);
        bool hasAllData = true;
        int[] matchDeviceData = null;
        string[] matchNames = null;
        int[] matchDeviceStatistics = null;
        if (PlayerPrefs.HasKey(deviceDataKey))
        {
            matchDeviceData = PlayerPrefsX.GetIntArray(deviceDataKey);
        }
        else
        {
            hasAllData = false;
        }
        if (PlayerPrefs.HasKey(matchNamesKey))
        {
            matchNames = PlayerPrefsX.GetStringArray(matchNamesKey);
        }
        else
        {
            hasAllData = false;
        }
        if (PlayerPrefs.HasKey(statisticsKey))
        {
            matchDeviceStatistics = PlayerPrefsX.GetIntArray(statisticsKey);
        }
        else
        {
            hasAllData = false;
        }

        // Missing pieces are passed as null, so the game still loads from whatever data exists
        // before the error popup appears.
        sScorecard.LoadLocalGameData(matchDeviceData, matchNames);
        if (matchDeviceStatistics != null)
        {
            sScorecard.DeviceStatistics.LoadFromArray(matchDeviceStatistics);
        }

        if (!hasAllData)
        {
            PopupManager.Instance.CreatePopup(PopupManager.Template.OkButton, PopupManager.Importance.Standard, "Loading Error",
                "Some or all of this game's data is missing! This is terrible news. You can finish it from whatever state it's in now, or close and remove it.");
        }
    }
}
