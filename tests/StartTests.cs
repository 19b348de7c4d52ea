/*
 * Checks the starting state after Start(): the main menu, signed out, with a save from an earlier
 * run listed. It also checks that How to Play shows the rules and that back returns to the main
 * menu.
 */
using Xunit;

// The start: the scene loads at the main menu; How to Play and back
public class StartTests : GameTest
{
    [Fact]
    public void GameStartsAtTheMainMenuSignedOutWithSavedGamesListed()
    {
        Start();
        // Leaving a rolled game creates a save that the second Start() must list.
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice", "back");

        Start();

        string screen = Screen;
        Assert.StartsWith("== MainMenu ==", screen);
        Assert.Contains("[Sign in to Google Play Games]", screen);
        Assert.DoesNotContain("New Online Game", screen);
        Assert.Contains("Saved Games [SinglePlayerIcon Single Player [Remove]]", screen);
    }

    [Fact]
    public void HowToPlayShowsTheRulesAndBackReturnsToTheMainMenu()
    {
        Start();

        Do("MainMenu.OnClickHowToPlay");
        Assert.StartsWith("== HowToPlay ==", Screen);
        Assert.Contains("Full House (3 of one face and 2 of another) 25", Screen);

        Do("back");
        Assert.StartsWith("== MainMenu ==", Screen);
    }
}
