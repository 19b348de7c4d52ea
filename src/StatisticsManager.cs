/*
 * Keeps one array of integer counters, indexed by the Stat enum. Awake sets the static instance
 * and loads the whole array from PlayerPrefs under a single key. GetStat, SetStat and IncreaseStat
 * change only the copy in memory, and nothing reaches storage until Save writes the whole array
 * back.
 */
using UnityEngine;

// Keeps the player's statistics over all finished games, stored in PlayerPrefs
public class StatisticsManager : MonoBehaviour
{
	/// <summary>
	/// The position of each entry is its index in the stored array. Inserting or reordering entries
	/// would move saved values onto other stats, so new stats belong just before StatCount.
	/// </summary>
	public enum Stat
	{
		// Game modes
		SinglePlayerGames, SoloGames, ComputersPlayed, ComputersBeaten,
		PassAndPlayGames, OnlineTurnBasedGames, OnlineChallengeGames, HumansPlayed, HumansBeaten,
		// Wins and losses
		Won, Lost, Tied,
		// Scores
		ScoreTotal, HighestScore, LowestScore,
		OnesScore, TwosScore, ThreesScore, FoursScore, FivesScore, SixesScore,
		Color1Score, Color2Score, Color3Score, Color4Score, Color5Score,
		TotalSingles, TotalColors, TotalVariety, SinglesBonus, ColorsBonus,
		// Varieties
		FourOfAKind, FourOfAKindScore, FourOfAColor, FourOfAColorScore,
		FullHouse, PaintedHouse, Straight, Rainbow, Flush, ChanceScore, ZeroScores,
		// Five of a kinds
		FiveOfAKindGames, FiveOfAKindTotal, FiveOfAKindMost, FiveOfAKindWastes, FiveOfAKindFirstTurn, FiveOfAKindLastTurn,
		// Rolling
		RollAmount, RollEndFirst, RollEndSecond, RollEndThird,
		RolledOnes, RolledTwos, RolledThrees, RolledFours, RolledFives, RolledSixes,
		RolledColor1, RolledColor2, RolledColor3, RolledColor4, RolledColor5,
		HeldOnes, HeldTwos, HeldThrees, HeldFours, HeldFives, HeldSixes,
		HeldColor1, HeldColor2, HeldColor3, HeldColor4, HeldColor5,

		/// <summary>
		/// Its position equals the number of real stats, so it gives the array's length and the
		/// screen's loop bound.
		/// </summary>
		StatCount // Not an actual stat, do not use!
	}

	private const string sStatisticsKey = "Statistics";

	// Static instance of this script
	public static StatisticsManager Instance { get; private set; }

	private int[] mStats;


	void Awake()
	{
		Instance = this;
		mStats = PlayerPrefsX.GetIntArray(sStatisticsKey, 0, (int)Stat.StatCount);
	}


	public int GetStat(Stat stat)
	{
		return mStats[(int)stat];
	}

	public void SetStat(Stat stat, int value)
	{
		mStats[(int)stat] = value;
	}

	public void IncreaseStat(Stat stat, int amount = 1)
	{
		// The amount defaults to 1, so IncreaseStat(Stat.Won) adds one win, and a negative amount
		// lowers the counter.
		mStats[(int)stat] += amount;
	}

	public void Save()
	{
		PlayerPrefsX.SetIntArray(sStatisticsKey, mStats);
		// Without this flush, changes written with SetIntArray may not be kept if the app ends.
		PlayerPrefs.Save();
	}
}
