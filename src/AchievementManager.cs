/*
 * Tracks progress toward a fixed set of achievements, saves each one's progress in PlayerPrefs,
 * and sends unreported progress to Google Play Games through OnlineManager. Awake builds one
 * record per enum value, gives it a key and goal, and reloads saved progress. GainAchievement
 * advances a record, saves it and starts reporting. BeginReporting re-checks local unlocks against
 * the online state, then a coroutine reports pending records one at a time. SetAchievementReported
 * takes a report result for an index, clears that record's pending flag and restarts reporting;
 * mIsReporting keeps a second run from starting.
 */
using System.Collections;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public enum Id
    {
        GoldenDice,
        PrecisionShooter,
        SprintingAhead,
        StrongToTheFinish,
        OldFaithfulDice,
        Illustraightor,
        PlainJane,
        OverTheRainbow,
        MasterStategist,
        PowerRoller,
        MasterPalette,
        TheSpiceOfLife,
        BountyHunter,
        ColorStreak,
        DicePaintingProdigy,
        DecisiveDice,
        PhotoFinish,
        BrainOverBrawn,
        HonorRoll,
        TieDie,
        PerfectScoreIfThisWasGolf,

        /// <summary>
        /// Its numeric value equals the number of real ids, so it sizes the array and bounds every
        /// loop.
        /// </summary>
        IdCount // Not an actual Id, do not use!
    }
    
    public static AchievementManager Instance { get; private set; }

    /// <summary>
    /// Status counts progress and the record is unlocked once Status reaches StatusGoal.
    /// NeedsReporting starts true, so a record with no saved data counts as pending, but the
    /// reporter skips it while Status is 0. IsNew is never saved, so it is lost on restart.
    /// </summary>
    private class Achievement
    {
        public string IdKey;
        public int Status;
        public int StatusGoal;
        public bool NeedsReporting = true;
        public bool IsNew;

        /// <summary>
        /// A goal above 1, such as 55 for OldFaithfulDice, makes the achievement incremental; the
        /// default goal of 1 makes it a one-step unlock.
        /// </summary>
        public bool IsIncremental { get { return StatusGoal > 1; } }
        public bool IsUnlocked { get { return Status >= StatusGoal; } }

        public void SetInfo(string idKey, int statusGoal = 1)
        {
            IdKey = idKey;
            StatusGoal = statusGoal;
        }

        public void Save()
        {
            // Stored as two ints under the record's key, Status then 1 or 0 for NeedsReporting;
            // Awake reads them back in this order.
            int[] settings = { Status, NeedsReporting ? 1 : 0 };
            PlayerPrefsX.SetIntArray(IdKey, settings);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// True from BeginReporting until the coroutine ends.
    /// </summary>
    private bool mIsReporting = false;
    private Achievement[] mAchievements = new Achievement[(int)Id.IdCount];
    
    /// <summary>
    /// The 20-second pause after each successful report, created once and reused for every yield.
    /// </summary>
    YieldInstruction waitForSecondsReport = new WaitForSeconds(20);

	private void Awake()
	{
        AchievementManager.Instance = this;        

	    // Every slot must hold a record before SetInfo and loading index into the array.
	    for (int i = 0; i < (int)Id.IdCount; ++i) 
        {
            mAchievements[i] = new Achievement();
	    }
        
        // Initialize Google Play Game Services Info
        mAchievements[(int)Id.GoldenDice].SetInfo("ACHIEVEMENT_ID_GOLDEN_DICE");
        mAchievements[(int)Id.PrecisionShooter].SetInfo("ACHIEVEMENT_ID_PRECISION_SHOOTER");
        mAchievements[(int)Id.SprintingAhead].SetInfo("ACHIEVEMENT_ID_SPRINTING_AHEAD");
        mAchievements[(int)Id.StrongToTheFinish].SetInfo("ACHIEVEMENT_ID_STRONG_TO_THE_FINISH");
        mAchievements[(int)Id.OldFaithfulDice].SetInfo("ACHIEVEMENT_ID_OLD_FAITHFUL_DICE", 55);
        mAchievements[(int)Id.Illustraightor].SetInfo("ACHIEVEMENT_ID_ILLUSTRAIGHTOR");
        mAchievements[(int)Id.PlainJane].SetInfo("ACHIEVEMENT_ID_PLAIN_JANE");
        mAchievements[(int)Id.OverTheRainbow].SetInfo("ACHIEVEMENT_ID_OVER_THE_RAINBOW");
        mAchievements[(int)Id.MasterStategist].SetInfo("ACHIEVEMENT_ID_MASTER_STRATEGIST");
        mAchievements[(int)Id.PowerRoller].SetInfo("ACHIEVEMENT_ID_POWER_ROLLER");
        mAchievements[(int)Id.MasterPalette].SetInfo("ACHIEVEMENT_ID_MASTER_PALETTE");
        mAchievements[(int)Id.TheSpiceOfLife].SetInfo("ACHIEVEMENT_ID_THE_SPICE_OF_LIFE");
        mAchievements[(int)Id.BountyHunter].SetInfo("ACHIEVEMENT_ID_BOUNTY_HUNTER", 25);
        mAchievements[(int)Id.ColorStreak].SetInfo("ACHIEVEMENT_ID_COLOR_STREAK", 25);
        mAchievements[(int)Id.DicePaintingProdigy].SetInfo("ACHIEVEMENT_ID_DICE_PAINTING_PRODIGY");
        mAchievements[(int)Id.DecisiveDice].SetInfo("ACHIEVEMENT_ID_DECISIVE_DICE");
        mAchievements[(int)Id.PhotoFinish].SetInfo("ACHIEVEMENT_ID_PHOTO_FINISH");
        mAchievements[(int)Id.BrainOverBrawn].SetInfo("ACHIEVEMENT_ID_BRAIN_OVER_BRAWN");
        mAchievements[(int)Id.HonorRoll].SetInfo("ACHIEVEMENT_ID_HONOR_ROLL", 50);
        mAchievements[(int)Id.TieDie].SetInfo("ACHIEVEMENT_ID_TIE_DIE");
        mAchievements[(int)Id.PerfectScoreIfThisWasGolf].SetInfo("ACHIEVEMENT_ID_PERFECT_SCORE_IF_THIS_WAS_GOLF");

        for (int i = 0; i < (int)Id.IdCount; ++i)
        {
            // Only previously saved keys are loaded; the others keep Status 0 and NeedsReporting
            // true.
            if (PlayerPrefs.HasKey(mAchievements[i].IdKey))
            {
                int[] settings = PlayerPrefsX.GetIntArray(mAchievements[i].IdKey, 0, 2);
                mAchievements[i].Status = settings[0];
                mAchievements[i].NeedsReporting = (settings[1] == 1);
            }
        }
	}
    
    /// <summary>
    /// Scans every record without stopping early, so all IsNew flags are cleared and each unlock
    /// makes this return true only once.
    /// </summary>
    public bool HasNewAchievement()
    {
        bool newAchievement = false;

        for (int i = 0; i < (int)Id.IdCount; ++i)
        {
            if (mAchievements[i].IsNew)
            {
                newAchievement = true;
                mAchievements[i].IsNew = false;
            }
        }

        return newAchievement;
    }

    /// <summary>
    /// Ignores ids at or past IdCount and records already unlocked. Incremental progress adds
    /// incrementalAmount with no cap: BountyHunter at 24 plus 3 becomes 27, which passes goal 25
    /// and sets IsNew. A one-step record gets Status 100, above its goal of 1, so it unlocks at
    /// once.
    /// </summary>
    public void GainAchievement(Id id, int incrementalAmount = 1)
    {
        if (id >= Id.IdCount)
        {
            return;
        }

        Achievement achievement = mAchievements[(int)id];

        if (achievement.IsUnlocked)
        {
            return;
        }

        if (achievement.IsIncremental)
        {
            achievement.Status += incrementalAmount;
        }
        else
        {
            achievement.Status = 100;
        }

        // The record is flagged and saved before reporting starts, so the progress persists even
        // if reporting cannot run now.
        achievement.NeedsReporting = true;

        if (achievement.Status >= achievement.StatusGoal)
        {
            achievement.IsNew = true;
        }

        achievement.Save();
        BeginReporting();
    }

    /// <summary>
    /// A failed report changes nothing. On success the flag is cleared and saved only if it was
    /// still set, then reporting is restarted; while a run is active that call returns at once.
    /// </summary>
    public void SetAchievementReported(int id, bool success)
    {
        if (id < 0 || id >= (int)Id.IdCount)
        {
            return;
        }

        if (success)
        {
            if (mAchievements[id].NeedsReporting)
            {
                mAchievements[id].NeedsReporting = false;
                mAchievements[id].Save();
            }

            BeginReporting();
        }
    }

    public void BeginReporting()
    {
        // Does nothing during a run or when not signed in; pending flags stay saved for a later
        // call.
        if (mIsReporting || !OnlineManager.Instance.Authenticated)
        {
            return;
        }

        // Check with the Play Games API to see if we were wrong about any achievements that need reporting
        {
            GooglePlayGames.BasicApi.Achievement ach;
            Achievement internalAch;

            for (int i = 0; i < (int)Id.IdCount; ++i)
            {
                internalAch = mAchievements[i];

                ach = OnlineManager.Instance.GetAchievement(internalAch.IdKey);

                // A record unlocked locally but still locked online is flagged again, even if its
                // flag was cleared earlier; this change is not saved here.
                if (internalAch.IsUnlocked && !ach.IsUnlocked)
                {
                    internalAch.NeedsReporting = true;
                }
            }
        }

        mIsReporting = true;
        StartCoroutine(ReportAchievements());
    }

    /// <summary>
    /// Scans records in id order and reports the first one that is pending and has progress. A
    /// successful report sets i to -1, which the increment turns into 0, so after the 20-second
    /// wait the scan restarts from the first record. A record stays pending until
    /// SetAchievementReported clears it, so it is sent again on the next pass. A full pass with
    /// nothing to report, or a failed report, ends the run.
    /// </summary>
    private IEnumerator ReportAchievements()
    {
        Achievement achievement;
        int i = 0;

        while (i < (int)Id.IdCount)
        {
            achievement = mAchievements[i];

            if (achievement.NeedsReporting && achievement.Status > 0)
            {
                if (OnlineManager.Instance.ReportAchievement(i, achievement.IdKey, achievement.Status, achievement.IsIncremental))
                {
                    i = -1;   // We just always reset, in case there is an error in our flow and something needs reporting that doesn't. It's better this way.
                    yield return waitForSecondsReport;
                }
                else
                {
                    // if it failed, stop trying, just do it later as data is loaded
                    break;
                }
            }

            i++;
        }
        
        // Reached on both the normal end and the break, so BeginReporting can start a new run.
        mIsReporting = false;
    }
}
