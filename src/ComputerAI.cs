/*
 * Plays the computer's side of a singleplayer game. Each call to DoNextMove restarts one delayed
 * NextMove coroutine, which takes a single step: the first roll, ending a turn whose score is
 * selected, choosing which dice to hold, rolling again, or choosing a category. Choosing holds
 * runs CalculateScores. It tries all 32 hold masks over the five dice, rates every open category
 * per mask as Score times Chance, and holds the dice of the best mask. Choosing a category runs
 * PickCategory, which walks a fixed priority order over the scores the current dice would earn.
 * The hold and category steps reschedule themselves through DoNextMove, but after a roll the next
 * step waits for an outside call.
 */
using System;
using System.Collections;
using UnityEngine;

public class ComputerAI : MonoBehaviour
{
    [SerializeField]
	private Scorecard mScorecard;
    [SerializeField]
	private ScorecardCommands mCommands;

    /// <summary>
    /// Set only from DoNextMove's argument. When true, the next NextMove step recalculates holds
    /// ahead of rolling or picking, though a selected score still ends the turn first.
    /// </summary>
    private bool needsCalculating = false;
    /// <summary>
    /// One row per hold mask (0 to 31, bit i set means die i is held) and one entry per Category.
    /// Entries are reused on every CalculateScores call, so values not reassigned there, such as
    /// the fixed Scores set in Awake, persist.
    /// </summary>
    private CategoryCalculation[][] mCategoryCalculation = new CategoryCalculation[32][];
	/// <summary>
	/// Count of held dice per face, indexed by face minus one; refilled for each mask.
	/// </summary>
	private int[] mDiceValues = new int[6];
	/// <summary>
	/// Count of held dice per color, indexed by color minus one.
	/// </summary>
	private int[] mDiceColors = new int[5];
	/// <summary>
	/// Sum of the face values of held dice per color, indexed by color minus one.
	/// </summary>
	private int[] mDiceColorTotals = new int[5];
    /// <summary>
    /// Cached delays reused by NextMove; UserSettings.FasterAIEnabled chooses between them.
    /// </summary>
    private YieldInstruction waitForSecondsAISlow = new WaitForSeconds(0.6f);
    private YieldInstruction waitForSecondsAIFast = new WaitForSeconds(0.15f);

    void Awake()
    {
        // Assigned without any check, so if several ComputerAI objects exist the last one to wake
        // is the Instance.
        Instance = this;

        for (int x = 0; x < 32; ++x)
        {
            mCategoryCalculation[x] = new CategoryCalculation[(int)Category.CategoryCount];
            for (int y = 0; y < (int)Category.CategoryCount; ++y)
            {
                mCategoryCalculation[x][y] = new CategoryCalculation(x);
            }
            // CalculateScores reassigns Score only for singles, colors, FourOfAKind, FourOfAColor,
            // Flush and FiveOfAKind, so FullHouse, PaintedHouse, Straight and Rainbow keep these
            // values.
            mCategoryCalculation[x][(int)Category.FullHouse].Score = 25;
            mCategoryCalculation[x][(int)Category.PaintedHouse].Score = 25;
            mCategoryCalculation[x][(int)Category.Straight].Score = 40;
            mCategoryCalculation[x][(int)Category.Rainbow].Score = 35;
            mCategoryCalculation[x][(int)Category.Flush].Score = 45;
            mCategoryCalculation[x][(int)Category.FiveOfAKind].Score = 50;
        }
    }

    public static ComputerAI Instance { get; private set; }

	/// <summary>
	/// Stops any pending run before starting a new one, so only one step is ever queued. Does
	/// nothing once the game is over. Passing true makes the next step recalculate which dice to
	/// hold.
	/// </summary>
	public void DoNextMove(bool isRestarting)
	{
		if(mScorecard.GameOver)
		{
			return;
		}
		
		needsCalculating = isRestarting;
		// Stopping by name works because the coroutine is also started by name.
		StopCoroutine("NextMove");
		StartCoroutine("NextMove");
	}
	
	public void CancelMove()
	{
		StopCoroutine("NextMove");
	}

    /// <summary>
    /// Performs one AI step after a delay. It acts only on an open singleplayer card when
    /// PlayerTurn is nonzero and the game is not over; otherwise it ends with no effect.
    /// </summary>
    IEnumerator NextMove()
    {
		if(UserSettings.FasterAIEnabled)
		{
			yield return waitForSecondsAIFast;
		}
		else
		{
			yield return waitForSecondsAISlow;
		}

		if(mScorecard.IsOpen && mScorecard.Type == Scorecard.GameType.Singleplayer
			&& mScorecard.PlayerTurn != 0 && !mScorecard.GameOver)
		{
			// With three rolls left the dice are rolled without evaluating holds. The coroutine
			// then ends, and the next step waits for a new DoNextMove call.
			if(mCommands.RollsLeft == 3)
			{
				mCommands.RollDice();
			}
			else
			{
				bool holdingAll = mCommands.IsDieSelected(0) && mCommands.IsDieSelected(1)
					&& mCommands.IsDieSelected(2) && mCommands.IsDieSelected(3) && mCommands.IsDieSelected(4);
				// A score already selected ends the turn before any other check.
				if(mScorecard.HasSelectedScore())
				{
					mScorecard.EndTurn();
				}
				else if(needsCalculating)
				{
					// CalculateScores sets the holds, and DoNextMove(false) clears
					// needsCalculating so the following step rolls or picks instead of
					// recalculating.
					CalculateScores();
                    DoNextMove(false);
				}
				else if(!holdingAll && mCommands.RollsLeft > 0)
				{
					// Reached only when some die is unheld and rolls remain; holding all five
					// moves straight to picking a category.
					mCommands.RollDice();
				}
				else
				{
					// Updates the card to PlayerTurn when a different player is being viewed,
					// before PickCategory selects a field.
					if(mScorecard.PlayerView != mScorecard.PlayerTurn)
					{
						mScorecard.UpdateCard(mScorecard.PlayerTurn, false);
					}
					PickCategory();
                    DoNextMove(false);
				}
			}
		}
    }

    /// <summary>
    /// Best-rated category per hold mask, or null when every category is filled.
    /// </summary>
    private CategoryCalculation[] mBestCategories = new CategoryCalculation[32];
    private int[] mCategoryBackupRating = new int[32];
    /// <summary>
    /// Evaluates every hold mask against the current dice and open fields. Partial holds get Chance
    /// = 1 - q^RollsLeft, with q a per-roll fraction fixed in each branch. Then holds the dice of
    /// the mask whose best category has the highest Rating. Ties keep the lower category index and
    /// the lower mask.
    /// </summary>
    private void CalculateScores()
    {
        for (int holdData = 0; holdData < 32; ++holdData)
        {
            // BitArray built from an int exposes its bits least significant first, so bit i is die
            // i: mask 5 (binary 00101) holds dice 0 and 2.
            BitArray holdArray = new BitArray(new int[] { holdData });
			int holdCount = 0;
			int holdScoreCount = 0;

            for (int i = 0; i < 6; ++i)
            {
                mDiceValues[i] = 0;
            }
            for (int i = 0; i < 5; ++i)
            {
                mDiceColors[i] = 0;
                mDiceColorTotals[i] = 0;
            }
            for (int i = 0; i < 5; ++i)
            {
                if (holdArray[i])
                {
                    ++holdCount;
                    // Die values must be 1 to 6 and colors 1 to 5, or these indices fall outside
                    // the arrays.
                    ++mDiceValues[mCommands.GetDieValue(i) - 1];
                    ++mDiceColors[mCommands.GetDieColor(i) - 1];
                    mDiceColorTotals[mCommands.GetDieColor(i) - 1] += mCommands.GetDieValue(i);
                }
            }

            // Faces grouped by how many held dice show them. d1Value and d2Value take the first
            // and second face held exactly twice; d3Value and d4Value a face held three or four
            // times; d5Value one held five or more; 0 means none. Holding 2,2,5,5,5 gives d1Value
            // 2 and d3Value 5.
            int d1Value = 0;
            int d2Value = 0;
            int d3Value = 0;
            int d4Value = 0;
            int d5Value = 0;
            for (int i = 0; i < 6; ++i)
            {
                if (mDiceValues[i] > 1)
                {
                    if (mDiceValues[i] == 2)
                    {
                        if (d1Value == 0)
                        {
                            d1Value = i + 1;
                        }
                        else
                        {
                            d2Value = i + 1;
                        }
                    }
                    else
                    {
                        switch (mDiceValues[i])
                        {
                            case 3:
                                d3Value = i + 1;
                                break;
                            case 4:
                                d4Value = i + 1;
                                break;
                            default:
                                d5Value = i + 1;
                                break;
                        }
                    }
                }
            }

            // Same grouping for colors, by held count per color, with 0 meaning none.
            int c1Value = 0;
            int c2Value = 0;
            int c3Value = 0;
            int c4Value = 0;
            int c5Value = 0;
            for (int i = 0; i < 5; ++i)
            {
                if (mDiceColors[i] > 1)
                {
                    if (mDiceColors[i] == 2)
                    {
                        if (c1Value == 0)
                        {
                            c1Value = i + 1;
                        }
                        else
                        {
                            c2Value = i + 1;
                        }
                    }
                    else
                    {
                        switch (mDiceColors[i])
                        {
                            case 3:
                                c3Value = i + 1;
                                break;
                            case 4:
                                c4Value = i + 1;
                                break;
                            default:
                                c5Value = i + 1;
                                break;
                        }
                    }
                }
            }

            for (int i = 0; i < (int)Category.CategoryCount; ++i)
            {
				// -1 marks a category as filled. Only open categories are reset to 0 below, and
				// the best-pick loop skips negative Ratings.
				mCategoryCalculation[holdData][i].Rating = -1;
			}

            // c follows the Category order, so singles fill indices 0 to 5 and colors 6 to 10.
            int c = 0;
			// Singles
			for(int i = 0; i < 6; ++i)
			{
				// -1 from the scorecard means the field is still open.
				if(mScorecard.GetSinglesScore(i + 1) == -1)
				{
					// holdScoreCount counts open singles and colors fields. Flush and FiveOfAKind
					// use it below to lower their Score when not yet certain.
					++holdScoreCount;
					CategoryCalculation cat = mCategoryCalculation[holdData][c];
					cat.Rating = 0;
					// Chance is 1 once three of this face are held, 0 if any held die shows
					// another face, and otherwise 1 - ((6r - 1) / 6r)^RollsLeft. Holding two 4s
					// with two rolls left: r = 1, Chance = 1 - (5/6)^2 ≈ 0.31, Score = 2 * 4 * 5 =
					// 40, Rating ≈ 12.2.
					int roll = 3 - mDiceValues[i];
					if(roll <= 0)
					{
						cat.Chance = 1;
					}
					else if(mDiceValues[i] == holdCount)
					{
						cat.Chance = 1 - Mathf.Pow((float) (roll * 6 - 1) / (roll * 6), mCommands.RollsLeft);
					}
					else
					{
						cat.Chance = 0;
					}
					// With none of this face held, Score is 0 and so is Rating.
					cat.Score = mDiceValues[i] * (i + 1) * 5;
				}
				++c;
			}
			
			// Colors
			c = 6;
			for(int i = 0; i < 5; ++i)
			{
				if(mScorecard.GetColorsScore(i + 1) == -1)
				{
					++holdScoreCount;
					CategoryCalculation cat = mCategoryCalculation[holdData][c];
					cat.Rating = 0;
					// Derived from the held total of this color; totals of 13 or more give roll <=
					// 0 and Chance 1. A total of 6 gives ceil(7 / 3.5) = 2, so with only this
					// color held and two rolls left Chance = 1 - (9/10)^2 = 0.19 and Score = 12 +
					// 6 = 18.
					int roll = (int)Mathf.Ceil((13 - mDiceColorTotals[i]) / 3.5f);
					if(roll <= 0)
					{
						cat.Chance = 1;
					}
					else if(mDiceColors[i] == holdCount)
					{
						cat.Chance = (1 - Mathf.Pow((float) (roll * 5 - 1) / (roll * 5), mCommands.RollsLeft));
					}
					else
					{
						cat.Chance = 0;
					}
					cat.Score = 12 + mDiceColorTotals[i];
				}
				++c;
			}

            // Variety
            if (mScorecard.GetVarietyScore(Scorecard.Variety.FourOfAKind) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.FourOfAKind];
			    cat.Rating = 0;
			    // Five or more of a face scores five times that face with certainty. Four held
			    // among at least four dice is also certain and scores four times the face plus 3.
			    if(d5Value != 0)
			    {
				    cat.Chance = 1;
				    cat.Score = d5Value * 5;
			    }
			    else if(d4Value != 0 && holdCount >= 4)
			    {
				    cat.Chance = 1;
				    cat.Score = d4Value * 4 + 3;
			    }
			    else if(d3Value != 0 && holdCount == 3)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 5 / 6, mCommands.RollsLeft);
				    cat.Score = d3Value * 4 + 3;
			    }
			    else
			    {
				    if(d2Value != 0 && holdCount == 2)
				    {
					    cat.Chance = 1 - Mathf.Pow((float) 11 / 12, mCommands.RollsLeft);
				    }
				    else if(holdCount == 1)
				    {
					    cat.Chance = 1 - Mathf.Pow((float) 17 / 18, mCommands.RollsLeft);
				    }
				    else
				    {
					    cat.Chance = 1 - Mathf.Pow((float) 23 / 24, mCommands.RollsLeft);
				    }
				    // With no held dice max stays 0 and Score becomes 3.
				    int max = 0;
				    for(int i = 0; i < 6; ++i)
				    {
					    if(mDiceValues[i] > 0 && mDiceValues[i] * 4 + 6 > max)
					    {
						    max = i + 1;
					    }
				    }
				    cat.Score = max * 4 + 3;
			    }
            }

            if (mScorecard.GetVarietyScore(Scorecard.Variety.FourOfAColor) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.FourOfAColor];
			    cat.Rating = 0;
			    if(c5Value != 0)
			    {
				    cat.Chance = 1;
			    }
			    else if(c4Value != 0 && holdCount >= 4)
			    {
				    cat.Chance = 1;
			    }
			    else if(c3Value != 0 && holdCount == 3)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 4 / 5, mCommands.RollsLeft);
			    }
			    else if(c2Value != 0 && holdCount == 2)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 9 / 10, mCommands.RollsLeft);
			    }
			    else if(holdCount == 1)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 14 / 15, mCommands.RollsLeft);
			    }
			    else
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 19 / 20, mCommands.RollsLeft);
			    }
			    // Score is 15 when any of faces one to five is held exactly once, otherwise 20.
			    bool hasAt17 = false;
			    for(int i = 0; i < 5; ++i)
			    {
				    if(mDiceValues[i] == 1)
				    {
					    hasAt17 = true;
					    break;
				    }
			    }
			    cat.Score = hasAt17 ? 15 : 20;
            }
            if(mScorecard.GetVarietyScore(Scorecard.Variety.FullHouse) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.FullHouse];
			    // Score stays at 25 from Awake. Branches that set no Chance leave Rating at this
			    // 0, since only the Score and Chance setters recompute Rating.
			    cat.Rating = 0;
			    if(d5Value == 0 && d4Value == 0)
			    {
				    if(d3Value != 0)
				    {
					    if(d2Value != 0)
					    {
						    cat.Chance = 1;
					    }
					    else if(holdCount == 4)
					    {
						    cat.Chance = 1 - Mathf.Pow((float) 5 / 6, mCommands.RollsLeft);
					    }
				    }
				    else if(d2Value != 0)
				    {
					    if(d1Value != 0)
					    {
						    cat.Chance = 1 - Mathf.Pow((float) 5 / 6, mCommands.RollsLeft);
					    }
					    else if(holdCount == 3)
					    {
						    cat.Chance = 1 - Mathf.Pow((float) 11 / 12, mCommands.RollsLeft);
					    }
				    }
				    else if(holdCount == 2)
				    {
					    cat.Chance = 1 - Mathf.Pow((float) 17 / 18, mCommands.RollsLeft);
				    }
			    }
            }
            if(mScorecard.GetVarietyScore(Scorecard.Variety.PaintedHouse) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.PaintedHouse];
			    // As for FullHouse but counted by color; Rating stays 0 where no branch sets
			    // Chance.
			    cat.Rating = 0;
			    if(c5Value == 0 && c4Value == 0)
			    {
				    if(c3Value != 0)
				    {
					    if(c2Value != 0)
					    {
						    cat.Chance = 1;
					    }
					    else if(holdCount == 4)
					    {
						    cat.Chance = 1 - Mathf.Pow((float) 4 / 5, mCommands.RollsLeft);
					    }
				    }
				    else if(c2Value != 0)
				    {
					    if(c1Value != 0)
					    {
						    cat.Chance = 1 - Mathf.Pow((float) 4 / 5, mCommands.RollsLeft);
					    }
					    else if(holdCount == 3)
					    {
						    cat.Chance = 1 - Mathf.Pow((float) 9 / 10, mCommands.RollsLeft);
					    }
				    }
				    else if(holdCount == 2)
				    {
					    cat.Chance = 1 - Mathf.Pow((float) 14 / 15, mCommands.RollsLeft);
				    }
			    }
            }
            if(mScorecard.GetVarietyScore(Scorecard.Variety.Straight) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.Straight];
			    cat.Rating = 0;
			    // Counts faces with no held die, the left count ignoring face 6 and the right
			    // ignoring face 1, and keeps the smaller. Holding 2,3,4,5 leaves faces 1 and 6
			    // empty, so both counts are 1 and, with four dice held, Chance = 1 -
			    // (5/6)^RollsLeft. Holding 1 to 5 gives 0 holes and Chance 1.
			    int numHolesFromLeft = 0;
			    int numHolesFromRight = 0;
			    for(int i = 0; i < 6; ++i)
			    {
				    if(mDiceValues[i] == 0)
				    {
					    if(i != 5)
					    {
						    ++numHolesFromLeft;
					    }
					    if(i != 0)
					    {
						    ++numHolesFromRight;
					    }
				    }
			    }
			    int finalNumHoles = Mathf.Min(numHolesFromLeft, numHolesFromRight);
			    if(finalNumHoles == 0)
			    {
				    cat.Chance = 1;
			    }
			    else if(5 - holdCount == finalNumHoles)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) (finalNumHoles * 6 - 1) / (finalNumHoles * 6), mCommands.RollsLeft);
			    }
            }
            if(mScorecard.GetVarietyScore(Scorecard.Variety.Rainbow) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.Rainbow];
			    cat.Rating = 0;
			    // Counts colors absent from the held dice. Chance is set only when each unheld die
			    // is needed for a different missing color, so a hold that repeats a color keeps
			    // Rating at 0.
			    int numHoleColors = 5;
			    for(int i = 0; i < 5; ++i)
			    {
				    if(mDiceColors[i] > 0)
				    {
					    --numHoleColors;
				    }
			    }
			    if(numHoleColors == 0)
			    {
				    cat.Chance = 1;
			    }
			    else if(5 - holdCount == numHoleColors)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) (numHoleColors * 5 - 1) / (numHoleColors * 5), mCommands.RollsLeft);
			    }
            }
            if(mScorecard.GetVarietyScore(Scorecard.Variety.Flush) == -1)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.Flush];
			    cat.Rating = 0;
			    // Certain only when all five held dice share a color.
			    if(c5Value != 0 && holdCount == 5)
			    {
				    cat.Chance = 1;
			    }
			    else if(c4Value != 0 && holdCount == 4)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 4 / 5, mCommands.RollsLeft);
			    }
			    else if(c3Value != 0 && holdCount == 3)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 9 / 10, mCommands.RollsLeft);
			    }
			    else if(c2Value != 0 && holdCount == 2)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 14 / 15, mCommands.RollsLeft);
			    }
			    else if(holdCount == 1)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 19 / 20, mCommands.RollsLeft);
			    }
			    else
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 24 / 25, mCommands.RollsLeft);
			    }
			    // An uncertain flush scores 20 instead of 45 while any singles or colors field is
			    // open.
			    if(cat.Chance < 1 && holdScoreCount > 0)
			    {
				    cat.Score = 20;
			    }
			    else
			    {
				    cat.Score = 45;
			    }
            }
            // Unlike the other categories, availability here is tested with GetFiveOfAKindStatus()
            // != 0.
            if(mScorecard.GetFiveOfAKindStatus() != 0)
            {
                CategoryCalculation cat = mCategoryCalculation[holdData][(int)Category.FiveOfAKind];
			    cat.Rating = 0;
			    if(d5Value != 0)
			    {
				    cat.Chance = 1;
			    }
			    else if(d4Value != 0 && holdCount == 4)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 5 / 6, mCommands.RollsLeft);
			    }
			    else if(d3Value != 0 && holdCount == 3)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 11 / 12, mCommands.RollsLeft);
			    }
			    else if(d2Value != 0 && holdCount == 2)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 17 / 18, mCommands.RollsLeft);
			    }
			    else if(holdCount == 1)
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 23 / 24, mCommands.RollsLeft);
			    }
			    else
			    {
				    cat.Chance = 1 - Mathf.Pow((float) 29 / 30, mCommands.RollsLeft);
			    }
			    // An uncertain five of a kind scores 25 instead of 50 while any singles or colors
			    // field is open.
			    if(cat.Chance < 1 && holdScoreCount > 0)
			    {
				    cat.Score = 25;
			    }
			    else
			    {
				    cat.Score = 50;
			    }
            }

			// Pick the best rated category
			CategoryCalculation bestCat = null;
			// Strict comparison keeps the earliest category on equal Ratings.
			for(int i = 0; i < (int)Category.CategoryCount; ++i)
			{
				if(mCategoryCalculation[holdData][i].Rating >= 0)
				{
					if(bestCat == null || mCategoryCalculation[holdData][i].Rating > bestCat.Rating)
					{
						bestCat = mCategoryCalculation[holdData][i];
					}
				}
			}
            mBestCategories[holdData] = bestCat;
            mCategoryBackupRating[holdData] = 0;
        }

		// Only a strictly higher Rating replaces the current best, so the lowest mask wins ties.
		CategoryCalculation overallBestCategory = null;
		for (int holdData = 0; holdData < 32; ++holdData)
        {
            if (mBestCategories[holdData] != null)
            {
                if (overallBestCategory == null || mBestCategories[holdData].Rating > overallBestCategory.Rating)
                {
                    overallBestCategory = mBestCategories[holdData];
                }
            }
		}
		// With no rolls left the holds stay as they are; otherwise each die is held or released to
		// match the winning mask's HoldData.
		if(overallBestCategory != null && mCommands.RollsLeft > 0)
		{
			BitArray holdArray = new BitArray(new int[] {overallBestCategory.HoldData});
			for (int i = 0; i < 5; ++i)
			{
				mCommands.SetDieSelected(i, holdArray[i]);
			}
		}
    }

    /// <summary>
    /// Order must match CalculateScores, which fills singles at 0 to 5 and colors at 6 to 10 by
    /// position; CategoryCount sizes each row.
    /// </summary>
    enum Category
    {
        Ones,
        Twos,
        Threes,
        Fours,
        Fives,
        Sixes,
        Color1,
        Color2,
        Color3,
        Color4,
        Color5,
        FourOfAKind,
        FourOfAColor,
        FullHouse,
        PaintedHouse,
        Straight,
        Rainbow,
        Flush,
        FiveOfAKind,
        CategoryCount
    }

    /// <summary>
    /// One category's evaluation for one hold mask. Setting Score or Chance recomputes Rating as
    /// their product, while Rating is a plain field that CalculateScores also overwrites directly.
    /// </summary>
    class CategoryCalculation
    {
		public float Rating;
		private float mScore;
		private float mChance;

        /// <summary>
        /// holdData is the mask this entry belongs to and is fixed afterward; CalculateScores reads
        /// it back to set the held dice.
        /// </summary>
        public CategoryCalculation(int holdData)
        {
            HoldData = holdData;
        }

        public float Score
        {
            get
            {
                return mScore;
            }
            set
            {
                mScore = value;
                Rating = Score * Chance;
            }
        }

        public float Chance
        {
            get
            {
                return mChance;
            }
            set
            {
                mChance = value;
                Rating = Score * Chance;
            }
        }

        public int HoldData { get; private set; }
    }

    /// <summary>
    /// Selects a scorecard field for the current dice. Open variety fields that would score above 0
    /// are taken first, in a fixed order. Otherwise the best open single or color is found by a
    /// normalized value and used directly when it reaches 3, or after a fallback list when it does
    /// not.
    /// </summary>
    private void PickCategory()
    {
        if(mScorecard.GetVarietyScore(Scorecard.Variety.FiveOfAKind) == -1
	        && mCommands.GetScoreForVariety(Scorecard.Variety.FiveOfAKind) > 0)
        {
            mScorecard.SelectVarietyField(8);
        }
	    else if(mScorecard.GetVarietyScore(Scorecard.Variety.Flush) == -1
		    && mCommands.GetScoreForVariety(Scorecard.Variety.Flush) > 0)
	    {
            mScorecard.SelectVarietyField(7);
	    }
	    else if(mScorecard.GetVarietyScore(Scorecard.Variety.Straight) == -1
		    && mCommands.GetScoreForVariety(Scorecard.Variety.Straight) > 0)
	    {
            mScorecard.SelectVarietyField(4);
	    }
	    else if(mScorecard.GetVarietyScore(Scorecard.Variety.Rainbow) == -1
		    && mCommands.GetScoreForVariety(Scorecard.Variety.Rainbow) > 0)
	    {
            mScorecard.SelectVarietyField(5);
	    }
	    else if(mScorecard.GetVarietyScore(Scorecard.Variety.FullHouse) == -1
		    && mCommands.GetScoreForVariety(Scorecard.Variety.FullHouse) > 0)
	    {
            mScorecard.SelectVarietyField(2);
	    }
	    else if(mScorecard.GetVarietyScore(Scorecard.Variety.PaintedHouse) == -1
		    && mCommands.GetScoreForVariety(Scorecard.Variety.PaintedHouse) > 0)
	    {
            mScorecard.SelectVarietyField(3);
	    }
	    else
	    {
		    // topType 1 means a single, 2 a color, and -1 that every single and color field is
		    // filled.
		    int topType = -1;
		    int topIndex = -1;
		    float topMod = -1;
		    for(int i = 0; i < 6; ++i)
		    {
			    if(mScorecard.GetSinglesScore(i + 1) == -1)
			    {
				    // A single's score is divided by its face, so 12 points in fours gives 3.
				    float mod = (float) mCommands.GetScoreForSingles(i + 1) / (i + 1);
				    if(mod > topMod)
				    {
					    topType = 1;
					    topIndex = i;
					    topMod = mod;
				    }
			    }
		    }
		    for(int i = 0; i < 5; ++i)
		    {
			    if(mScorecard.GetColorsScore(i + 1) == -1)
			    {
				    // Color scores are divided by 4.32 and compared on the same scale. Singles win
				    // ties because only a strictly higher value replaces the current one.
				    float mod = (float) mCommands.GetScoreForColors(i + 1) / 4.32f;
				    if(mod > topMod)
				    {
					    topType = 2;
					    topIndex = i;
					    topMod = mod;
				    }
			    }
		    }
		    // Below 3, positive four-of-a-kind or four-of-a-color scores come first, then an open
		    // Chance, then the ones and twos.
		    if(topMod < 3)
		    {
                if(mScorecard.GetVarietyScore(Scorecard.Variety.FourOfAKind) == -1
			        && mCommands.GetScoreForVariety(Scorecard.Variety.FourOfAKind) > 0)
                {
                    mScorecard.SelectVarietyField(0);
                }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.FourOfAColor) == -1
			        && mCommands.GetScoreForVariety(Scorecard.Variety.FourOfAColor) > 0)
		        {
                    mScorecard.SelectVarietyField(1);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.Chance) == -1)
		        {
                    mScorecard.SelectVarietyField(6);
		        }
		        else if(mScorecard.GetSinglesScore(1) == -1)
		        {
                    mScorecard.SelectSingleField(0);
		        }
		        else if(mScorecard.GetSinglesScore(2) == -1)
		        {
                    mScorecard.SelectSingleField(1);
		        }
		        else if(topMod > 0)
		        {
			        // Any single or color with a positive value is used before a variety field is
			        // given up.
			        if(topType == 1)
			        {
                        mScorecard.SelectSingleField(topIndex);
			        }
			        else if(topType == 2)
			        {
                        mScorecard.SelectColorField(topIndex);
			        }
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.Flush) == -1)
		        {
                    // With every value at 0, variety fields are given up in this order. A
                    // zero-valued single or color is used only when all of them are filled.
                    mScorecard.SelectVarietyField(7);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.Rainbow) == -1)
		        {
                    mScorecard.SelectVarietyField(5);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.FiveOfAKind) == -1)
		        {
                    mScorecard.SelectVarietyField(8);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.Straight) == -1)
		        {
                    mScorecard.SelectVarietyField(4);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.FullHouse) == -1)
		        {
                    mScorecard.SelectVarietyField(2);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.PaintedHouse) == -1)
		        {
                    mScorecard.SelectVarietyField(3);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.FourOfAKind) == -1)
		        {
                    mScorecard.SelectVarietyField(0);
		        }
		        else if(mScorecard.GetVarietyScore(Scorecard.Variety.FourOfAColor) == -1)
		        {
                    mScorecard.SelectVarietyField(1);
		        }
		        else if(topType == 1)
		        {
                    mScorecard.SelectSingleField(topIndex);
		        }
		        else if(topType == 2)
		        {
                    mScorecard.SelectColorField(topIndex);
		        }
            }
            else
            {
		        // A value of 3 or more is taken directly.
		        if(topType == 1)
		        {
                    mScorecard.SelectSingleField(topIndex);
		        }
		        else if(topType == 2)
		        {
                    mScorecard.SelectColorField(topIndex);
		        }
            }
	    }
    }
}
