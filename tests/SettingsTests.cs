/*
 * Drives the settings screen and checks that its toggles, colors and link work. Changed settings
 * are kept across Start() restarts and take effect in the games that follow. Several tests change
 * a setting mid-game, then resume that game through SavedGame, so the new setting applies to turns
 * already underway.
 */
using UnityEngine;
using Xunit;

// The settings screen: toggles kept across restarts and doing what they name, colors, links
public class SettingsTests : GameTest
{
    [Fact]
    public void TogglesAreKeptAcrossRestarts()
    {
        Start();
        // Toggles can only be pressed while the settings screen is open.
        Assert.Contains("No visible button or toggle 'SoundToggle'", Do("press SoundToggle")); // the settings screen is closed
        Do("ActionBar.OnClickSettings", "press SoundToggle", "press ScoreHintToggle", "press AutoShowToggle", "press FasterAIToggle", "press SilentAIToggle");

        Start();
        Do("ActionBar.OnClickSettings");

        // Each toggle was pressed once, so the defaults were sound, hints and auto-show on, with
        // faster and silent AI off.
        Assert.Contains("[ ] Sound\n[ ] Score hints\n[ ] Auto-show card\n[x] Faster AI\n[x] Silent AI", Screen);
    }

    [Fact]
    public void SoundOffPlaysNoSound()
    {
        Start();
        Assert.Contains("Sound: Click", Do("ActionBar.OnClickSettings"));

        Do("press SoundToggle");

        Assert.DoesNotContain("Sound:", Do("back", "MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice"));
    }

    [Fact]
    public void ScoreHintsShowWhatEachBoxWouldScore()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice");
        Assert.Contains("Chance (", Screen);

        Do("back", "ActionBar.OnClickSettings", "press ScoreHintToggle", "back", "press SavedGame");

        // The hint shown in parentheses after each box name disappears, leaving the bare label.
        Assert.Contains("\nChance\n", Screen);
    }

    [Fact]
    public void AutoShowCardFollowsTheTurn()
    {
        Start();
        Do("MainMenu.OnClickPassAndPlay", "PassAndPlay.OnClickPlay");
        PlayTurn(Boxes[0]);
        // In pass-and-play the view follows the turn to player 2.
        Assert.Equal(1, Card.PlayerView);

        Do("back", "ActionBar.OnClickSettings", "press AutoShowToggle", "back", "press SavedGame");
        PlayTurn(Boxes[0]);

        // With auto-show off, the turn passes to player 0 while the view stays on player 2's card.
        Assert.Equal(0, Card.PlayerTurn);
        Assert.Equal(1, Card.PlayerView);
        Assert.Contains("[Back to the active card]", Screen);
    }

    // The simulated time the computer takes for its turn
    private float ComputerTurnTime()
    {
        // One human plays one computer. EndTurn returns only after the computer has played, since
        // the turn is back at 0, so the Engine.Time difference measures the computer's whole turn.
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 2", "ScorecardCommands.RollDice", Boxes[0]);
        float start = Engine.Time;
        Do("ScorecardCommands.EndTurn");
        Assert.Equal(0, Card.PlayerTurn);
        return Engine.Time - start;
    }

    [Fact]
    public void FasterAIShortensTheComputersWaits()
    {
        Start();
        float slow = ComputerTurnTime();

        Do("back", "ActionBar.OnClickSettings", "press FasterAIToggle", "back");

        // Faster AI must cut the computer's turn to less than half its default length.
        Assert.True(ComputerTurnTime() < slow / 2);
    }

    [Fact]
    public void SilentAIMutesTheComputerOnly()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 2", "ScorecardCommands.RollDice", Boxes[0]);
        Assert.Contains("Sound: RollDice", Do("ScorecardCommands.EndTurn"));

        Do("back", "ActionBar.OnClickSettings", "press SilentAIToggle", "back", "press SavedGame");

        Assert.Contains("Sound: RollDice", Do("ScorecardCommands.RollDice"));
        // With silent AI on, ending the human turn gives only the human's own two sounds, although
        // the computer did play, as the turn is back at 0.
        Assert.Equal("Sound: SelectCategory\nSound: Click\n", Do(Boxes[1], "ScorecardCommands.EndTurn"));
        Assert.Equal(0, Card.PlayerTurn);
    }

    [Fact]
    public void PickedColorsAreSavedAndUsedByTheCardDiceAndPopups()
    {
        Start();
        Do("ActionBar.OnClickSettings", "SettingsAndInfo.OnClickDiceColorButton 0", "HSVPicker.AssignColor #00FF00", "SettingsAndInfo.OnClickColorPickerSave");
        Do("SettingsAndInfo.OnClickThemeColorButton", "HSVPicker.AssignColor #112233", "SettingsAndInfo.OnClickColorPickerSave");
        // Closing without saving discards the blue, so Die 2 keeps its earlier color.
        Do("SettingsAndInfo.OnClickDiceColorButton 1", "HSVPicker.AssignColor #0000FF", "SettingsAndInfo.OnClickColorPickerCloseWithoutSaving");
        Assert.Contains("[#112233 Theme color]\n[#00FF00 Die 1] [#F2CC1A Die 2]", Screen);

        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ScorecardCommands.RollDice");
        Rig(new[] { 1, 2, 3, 4, 5 }, new[] { 1, 1, 1, 1, 1 });
        Dice.UpdateDiceColors();
        Assert.Contains("#00FF00 Color 1", Screen);
        // The second Image under Die1 carries the die color, here the green saved earlier.
        Assert.Equal(new Color(0f, 1f, 0f, 1f), Scene.Find("Die1").GetComponentsInChildren<UnityEngine.UI.Image>()[1].color);
        Do("ActionBar.OnClickCart", "UpgradePopup.OnClickRestore");
        // The saved theme color is also applied to popups.
        Assert.Contains("== PopupManager ==\n#112233\nRestoration", Screen);

        Do("PopupManager.OnClickButton 1", "UpgradePopup.OnClickClose", "ActionBar.OnClickSettings", "SettingsAndInfo.OnClickDiceColorResetButton");
        // Reset returns Die 1 to its default color.
        Assert.Contains("[#E63333 Die 1]", Screen);
    }

    [Fact]
    public void CreditsLinkOpensTheAddress()
    {
        Start();
        Assert.Contains("Opened link: https://example.com/credits", Do("ActionBar.OnClickSettings", "SettingsAndInfo.OnClickCreditsLink https://example.com/credits"));
    }
}
