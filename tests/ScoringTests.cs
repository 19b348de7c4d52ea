/*
 * Checks the scoring rules against a running one-player game. Each test rolls once so the dice
 * hold values, rigs their faces and colors, then either asks Dice for a box's score or ends turns
 * and reads the card. The constructor opens a fresh game before every test, so each starts with an
 * empty card and three rolls.
 */
using Xunit;

// The scoring rules the games rest on: each box's score, the column bonuses, Five of a Kind
// bonus and joker, and ending a turn
public class ScoringTests : GameTest
{
    public ScoringTests()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1");
    }

    /// <summary>
    /// Each pattern has a matching row and a near miss scoring 0. Four of a kind and Chance sum all
    /// five faces, 2+2+2+2+5 = 13 and 1+2+3+4+6 = 16, and four of a color sums them too, 1+2+3+4+5
    /// = 15. The other patterns score fixed values: 25, 25, 40, 35, 45 and 50. The straight row's
    /// dice are unordered, so order doesn't matter.
    /// </summary>
    [Theory]
    [InlineData(Scorecard.Variety.FourOfAKind, new[] { 2, 2, 2, 2, 5 }, new[] { 1, 2, 3, 4, 5 }, 13)]
    [InlineData(Scorecard.Variety.FourOfAKind, new[] { 2, 2, 2, 5, 5 }, new[] { 1, 2, 3, 4, 5 }, 0)]
    [InlineData(Scorecard.Variety.FourOfAColor, new[] { 1, 2, 3, 4, 5 }, new[] { 4, 4, 4, 4, 2 }, 15)]
    [InlineData(Scorecard.Variety.FourOfAColor, new[] { 1, 2, 3, 4, 5 }, new[] { 4, 4, 4, 2, 2 }, 0)]
    [InlineData(Scorecard.Variety.FullHouse, new[] { 3, 3, 3, 5, 5 }, new[] { 1, 2, 3, 4, 5 }, 25)]
    [InlineData(Scorecard.Variety.FullHouse, new[] { 3, 3, 3, 3, 5 }, new[] { 1, 2, 3, 4, 5 }, 0)]
    [InlineData(Scorecard.Variety.PaintedHouse, new[] { 1, 2, 3, 4, 5 }, new[] { 2, 2, 2, 4, 4 }, 25)]
    [InlineData(Scorecard.Variety.PaintedHouse, new[] { 1, 2, 3, 4, 5 }, new[] { 2, 2, 2, 2, 4 }, 0)]
    [InlineData(Scorecard.Variety.Straight, new[] { 6, 2, 5, 3, 4 }, new[] { 1, 1, 1, 1, 1 }, 40)]
    [InlineData(Scorecard.Variety.Straight, new[] { 1, 2, 3, 4, 6 }, new[] { 1, 1, 1, 1, 1 }, 0)]
    [InlineData(Scorecard.Variety.Rainbow, new[] { 1, 1, 1, 1, 1 }, new[] { 5, 4, 3, 2, 1 }, 35)]
    [InlineData(Scorecard.Variety.Rainbow, new[] { 1, 2, 3, 4, 5 }, new[] { 1, 1, 2, 3, 4 }, 0)]
    [InlineData(Scorecard.Variety.Chance, new[] { 1, 2, 3, 4, 6 }, new[] { 1, 2, 3, 4, 5 }, 16)]
    [InlineData(Scorecard.Variety.Flush, new[] { 1, 2, 3, 4, 6 }, new[] { 3, 3, 3, 3, 3 }, 45)]
    [InlineData(Scorecard.Variety.Flush, new[] { 1, 2, 3, 4, 6 }, new[] { 3, 3, 3, 3, 1 }, 0)]
    [InlineData(Scorecard.Variety.FiveOfAKind, new[] { 4, 4, 4, 4, 4 }, new[] { 1, 2, 3, 4, 5 }, 50)]
    [InlineData(Scorecard.Variety.FiveOfAKind, new[] { 4, 4, 4, 4, 1 }, new[] { 1, 2, 3, 4, 5 }, 0)]
    public void VarietyScoresOnlyItsPattern(Scorecard.Variety variety, int[] faces, int[] colors, int expected)
    {
        Assert.Equal(0, Dice.GetScoreForVariety(Scorecard.Variety.Chance)); // nothing before the first roll
        Do("ScorecardCommands.RollDice");
        // Rigging comes after the roll, since before the first roll every box scores 0.
        Rig(faces, colors);

        Assert.Equal(expected, Dice.GetScoreForVariety(variety));
    }

    [Fact]
    public void SinglesCountTheirFaceAndColorsTheFacesOfTheirColor()
    {
        Do("ScorecardCommands.RollDice");
        // Three fours give 3 × 4 = 12. Color 2 covers dice 0, 1 and 3, whose faces give 4 + 4 + 2
        // = 10.
        Rig(new[] { 4, 4, 1, 2, 4 }, new[] { 2, 2, 5, 2, 1 });

        Assert.Equal(12, Dice.GetScoreForSingles(4));
        Assert.Equal(0, Dice.GetScoreForSingles(3));
        Assert.Equal(10, Dice.GetScoreForColors(2));
        Assert.Equal(0, Dice.GetScoreForColors(3));
    }

    [Fact]
    public void SinglesBonusComesAt63AndColorsBonusAt65()
    {
        PlayTurn("Scorecard.OnClickSingleField 5", new[] { 6, 6, 6, 6, 6 });
        PlayTurn("Scorecard.OnClickSingleField 4", new[] { 5, 5, 5, 5, 1 });
        PlayTurn("Scorecard.OnClickSingleField 3", new[] { 4, 4, 4, 1, 2 });
        // 6×5 + 5×4 + 4×3 = 30 + 20 + 12 = 62, one short of the bonus, so the row shows only its
        // threshold.
        Assert.Equal(62, Score("Singles Subtotal"));
        Assert.Equal("Singles Bonus 35 at 63", Text("Singles Bonus"));

        // The single 1 in Ones brings the subtotal to 63, adding the 35 bonus for a total of 98.
        PlayTurn("Scorecard.OnClickSingleField 0", new[] { 1, 2, 2, 2, 2 });
        Assert.Equal(35, Score("Singles Bonus"));
        Assert.Equal(98, Score("Singles Total"));

        foreach (int color in new[] { 1, 2 })
        {
            Do("ScorecardCommands.RollDice");
            Rig(new[] { 6, 6, 6, 6, 6 }, new[] { color, color, color, color, color });
            Do("Scorecard.OnClickColorField " + (color - 1), "ScorecardCommands.EndTurn");
        }
        // Two colors of five sixes give 30 each, 60 in all, which is below 65, so the bonus stays
        // unscored (-1).
        Assert.Equal(-1, Score("Colors Bonus"));
        Do("ScorecardCommands.RollDice");
        Rig(new[] { 1, 1, 1, 1, 1 }, new[] { 3, 3, 3, 3, 3 });
        // Five ones in color 3 add 5, giving 65: the bonus is 35 and the total 100.
        Do("Scorecard.OnClickColorField 2", "ScorecardCommands.EndTurn");
        Assert.Equal(35, Score("Colors Bonus"));
        Assert.Equal(100, Score("Colors Total"));
    }

    [Fact]
    public void AnotherFiveOfAKindEarnsABonusAndIsAJokerOnceItsSinglesBoxIsUsed()
    {
        PlayTurn("Scorecard.OnClickVarietyField 8", new[] { 3, 3, 3, 3, 3 });
        Assert.Equal(50, Score("5 of a Kind"));

        Do("ScorecardCommands.RollDice");
        Rig(new[] { 3, 3, 3, 3, 3 });
        // The bonus check runs after Rig so it sees the rigged dice rather than the rolled ones.
        Dice.UpdateFiveOfAKindBonus();
        Assert.Equal(0, Dice.GetScoreForVariety(Scorecard.Variety.FullHouse)); // no joker while Threes is free
        Do("Scorecard.OnClickSingleField 2", "ScorecardCommands.EndTurn");
        // An extra five of a kind scores in its free Threes box (5 × 3 = 15) and earns the first
        // 100 bonus.
        Assert.Equal(15, Score("Threes"));
        Assert.Equal(100, Score("5 of a Kind Bonus"));

        Do("ScorecardCommands.RollDice");
        Rig(new[] { 3, 3, 3, 3, 3 });
        Dice.UpdateFiveOfAKindBonus();
        // With Threes used, the third five of a kind is a joker, so Full House scores its full 25.
        // The total is 50 + 15 + 25 + 200 = 290.
        Do("Scorecard.OnClickVarietyField 2", "ScorecardCommands.EndTurn");
        Assert.Equal(25, Score("Full House"));
        Assert.Equal(200, Score("5 of a Kind Bonus"));
        Assert.Equal("Score 290", Text("Tab1"));
    }

    [Fact]
    public void TheTurnDoesNotEndWithoutAPickedBox()
    {
        Do("ScorecardCommands.RollDice", "ScorecardCommands.RollDice", "ScorecardCommands.RollDice");
        Do("Scorecard.OnClickVarietyField 6", "Scorecard.OnClickVarietyField 6"); // the second tap unpicks
        Assert.Contains("[Select a score category]", Screen);

        // Three rolls use up the turn, and EndTurn without a picked box plays no click and scores
        // nothing, so Chance stays -1.
        Assert.DoesNotContain("Sound: Click", Do("ScorecardCommands.EndTurn"));

        Assert.Equal(0, Dice.RollsLeft);
        Assert.Equal(-1, Score("Chance"));
        Assert.Equal("Score 0", Text("Tab1"));
    }
}
