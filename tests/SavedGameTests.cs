/*
 * Covers pass-and-play turns and results, and the saves that games leave behind. Each test calls
 * Start() itself, and a second Start() inside a test acts as a restart that keeps what the earlier
 * steps stored. Saves are checked for being listed, resumed exactly, removed by the Remove button,
 * dropped when the game ends, and opened even when part of their data is gone.
 */
using UnityEngine;
using Xunit;

// Pass and play, and saved games kept across restarts
public class SavedGameTests : GameTest
{
    [Fact]
    public void PassAndPlayPassesTurnsInOrderAndKeepsTheNames()
    {
        Start();
        Do("MainMenu.OnClickPassAndPlay", "PassAndPlay.OnClickPlayers 3", "type PlayerName1 Ann", "type PlayerName2 Bob", "type PlayerName3 Cat", "PassAndPlay.OnClickPlay");
        // The tab shows the typed name, a score of 0 and the turn mark; there is no fourth tab for
        // three players.
        Assert.Equal("Ann 0 (turn)", Text("Tab1"));
        Assert.Null(Scene.Find("Tab4"));

        PlayTurn("Scorecard.OnClickVarietyField 6");
        Assert.Contains("(turn)", Text("Tab2"));
        // Viewing another card keeps the turn and offers a way back, which must be taken before
        // the next PlayTurn.
        Do("Scorecard.OnClickPlayerTab 0");
        Assert.Equal(0, Card.PlayerView);
        Assert.Contains("[Back to the active card]", Screen);
        Do("ScorecardCommands.ReturnToActiveCard");
        PlayTurn("Scorecard.OnClickVarietyField 6");
        PlayTurn("Scorecard.OnClickVarietyField 6");
        Assert.Contains("(turn)", Text("Tab1"));

        Start();
        Do("MainMenu.OnClickPassAndPlay", "PassAndPlay.OnClickPlayers 3");
        // The typed names are stored and fill the name fields of the next pass-and-play game.
        Assert.Contains("PlayerName3: [Cat]", Screen);
    }

    [Fact]
    public void PassAndPlayNamesTheWinnerOrTheTie()
    {
        Start();
        Do("MainMenu.OnClickPassAndPlay", "PassAndPlay.OnClickPlay");
        int[] colors = { 1, 2, 3, 4, 5 };
        foreach (string box in Boxes)
        {
            // Both players get identical faces and colors in every box, so their totals match.
            PlayTurn(box, new[] { 1, 2, 3, 4, 6 }, colors);
            PlayTurn(box, new[] { 1, 2, 3, 4, 6 }, colors);
        }
        Assert.Equal("It's a tie!", Text("WinnerText"));

        Do("ScorecardCommands.OnClickRematch");
        foreach (string box in Boxes)
        {
            PlayTurn(box, new[] { 1, 2, 3, 4, 6 }, colors);
            // Player 2's first die shows 2 instead of 1: that costs one point in Ones but gains
            // two in Twos, one in Color 1 and one in Chance, so player 2 ends ahead.
            PlayTurn(box, new[] { 2, 2, 3, 4, 6 }, colors);
        }
        Assert.Equal("Player 2 wins!", Text("WinnerText"));
        Assert.Contains("(winner)", Text("Tab2"));
    }

    [Fact]
    public void LeftGameIsListedAfterARestartAndResumesWhereItStood()
    {
        Start();
        Do("MainMenu.OnClickPassAndPlay", "PassAndPlay.OnClickPlay");
        PlayTurn("Scorecard.OnClickSingleField 2");
        Do("Scorecard.OnClickPlayerTab 0");
        int threes = Score("Threes");
        Do("ScorecardCommands.ReturnToActiveCard", "ScorecardCommands.RollDice", "ScorecardCommands.ToggleDie 1", "ScorecardCommands.RollDice");
        // The card is captured after two of three rolls with die 1 held, so the resumed game can
        // be compared with it exactly.
        string card = Screen;
        Do("back");
        Assert.Contains("Player 1, Player 2 [Remove]]", Screen);

        Start();
        Assert.Contains("Player 1, Player 2 [Remove]]", Screen);
        // The saved game can't be pressed while the cart popup covers it; back closes the popup
        // first.
        Assert.Contains("'SavedGame' is behind a popup", Do("ActionBar.OnClickCart", "press SavedGame"));
        Do("back", "press SavedGame");

        Assert.Equal(card, Screen);
        Assert.Equal(1, Card.PlayerTurn);
        Assert.Equal(1, Dice.RollsLeft);
        Assert.True(Dice.IsDieSelected(1));
        Do("Scorecard.OnClickPlayerTab 0");
        Assert.Equal(threes, Score("Threes"));
    }

    [Fact]
    public void RemoveButtonDeletesTheSave()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice", "ActionBar.OnClickUpArrow");
        Assert.Contains("Saved Games", Screen);

        Do("press RemoveButton");
        Assert.DoesNotContain("Saved Games", Screen);

        Start();
        Assert.DoesNotContain("Saved Games", Screen);
    }

    [Fact]
    public void FinishedGameLeavesNoSave()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice");
        Rig(new[] { 3, 3, 3, 3, 3 }); // left with five of a kind while its box is empty
        // Boxes[19] takes the rigged five of a kind, which scores 50 with no bonus because that
        // box was still empty.
        Do("back", "press SavedGame", Boxes[19], "ScorecardCommands.EndTurn");
        Assert.Equal("Score 50", Text("Tab1")); // 50, and no bonus
        for (int i = 0; i < Boxes.Length - 1; i++)
        {
            PlayTurn(Boxes[i]);
        }
        Assert.True(Card.GameOver);

        Do("ScorecardCommands.OnClickMainMenu");
        Assert.DoesNotContain("Saved Games", Screen);
        Start();
        Assert.DoesNotContain("Saved Games", Screen);
    }

    [Fact]
    public void SaveWithMissingDataShowsTheLoadingErrorAndStillOpens()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice", "back");
        // Removing one stored key leaves the save listed but incomplete.
        PlayerPrefs.DeleteKey("LD1");

        Do("press SavedGame");

        Assert.True(Card.IsOpen);
        Assert.Contains("Loading Error", Screen);
    }
}
