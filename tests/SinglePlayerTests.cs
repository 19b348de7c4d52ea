/*
 * Plays whole single-player games, solo or against computers, by scoring every box one turn at a
 * time. It checks the final totals and bonuses, the winner text, the statistics screen, and that a
 * rematch clears the card.
 */
using System.Linq;
using Xunit;

// Solo and computer games played to the end, and replaying
public class SinglePlayerTests : GameTest
{
    private static readonly string[] SinglesBoxes = { "Ones", "Twos", "Threes", "Fours", "Fives", "Sixes" };
    private static readonly string[] ColorBoxes = { "Color 1", "Color 2", "Color 3", "Color 4", "Color 5" };
    private static readonly string[] VarietyBoxes = { "4 of a Kind", "4 of a Color", "Full House", "Painted House", "Straight", "Rainbow", "Chance", "Flush", "5 of a Kind" };

    [Fact]
    public void SoloGameEndsWithTheTotalOfItsBoxesAndBonuses()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice");
        Do("ScorecardCommands.ToggleDie 0", "ScorecardCommands.ToggleDie 1", "ScorecardCommands.ToggleDie 2", "ScorecardCommands.ToggleDie 3", "ScorecardCommands.ToggleDie 4");
        foreach (string box in Boxes)
        {
            // PlayTurn is called once per box, so after the loop every box is filled and the game
            // must be over.
            PlayTurn(box); // the first turn's second roll, with all five dice held, rolls nothing
        }

        Assert.True(Card.GameOver);
        Assert.Contains("Game Over!", Screen);
        // Score is summed as a method group over the box labels.
        int singles = SinglesBoxes.Sum(Score);
        int colors = ColorBoxes.Sum(Score);
        Assert.Equal(singles, Score("Singles Subtotal"));
        // The bonuses follow the thresholds: 35 for singles at 63 or more, and 35 for colors at 65
        // or more.
        Assert.Equal(singles >= 63 ? 35 : 0, Score("Singles Bonus"));
        Assert.Equal(colors >= 65 ? 35 : 0, Score("Colors Bonus"));
        int total = Score("Singles Total") + Score("Colors Total") + VarietyBoxes.Sum(Score);
        Assert.Equal("Score " + total, Text("Tab1"));

        Do("ActionBar.OnClickStatistics");
        Assert.Contains("Solo Games: 1", Screen);
        Assert.Contains("Score Total: " + total, Screen);
        // The newline keeps the match to exactly 20.
        Assert.Contains("Roll Amount: 20\n", Screen);
    }

    [Fact]
    public void ComputersPlayTheirTurnsUnaidedAndAWinnerIsNamed()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 3");
        foreach (string box in Boxes)
        {
            // Both computers play within the human's PlayTurn, so the turn is back at 0 before
            // each box.
            Assert.Equal(0, Card.PlayerTurn);
            PlayTurn(box);
        }

        Assert.True(Card.GameOver);
        string winner = Text("WinnerText");
        // The text ends in "wins!", "win!" or "tie!".
        Assert.Matches("(wins!|win!|tie!)$", winner);
        Assert.Contains("(winner)", Text("LocalPlayers"));
        Do("ActionBar.OnClickStatistics");
        Assert.Contains("Single Player Games: 1", Screen);
        Assert.Contains("Computers Played: 2", Screen);
    }

    [Fact]
    public void ReplayStartsAFreshCard()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 2");
        foreach (string box in Boxes)
        {
            PlayTurn(box);
        }
        Assert.Contains("[Rematch]", Screen);

        Do("ScorecardCommands.OnClickRematch");

        Assert.False(Card.GameOver);
        Assert.Equal(2, Card.PlayerCount);
        // Every box is back to -1, the value of an unscored box.
        Assert.All(SinglesBoxes.Concat(ColorBoxes).Concat(VarietyBoxes), box => Assert.Equal(-1, Score(box)));
        Assert.Contains("[Roll (3 left)]", Screen);
        Assert.Contains("You 0", Text("Tab1"));
    }
}
