/*
 * Three xUnit facts drive the app through GameTest's console commands and check the rendered
 * screen text after each step. The "back" key pops one screen, and at the main menu it prints an
 * Android call that moves the app behind others, which the up arrow does not. Overlays opened on
 * top of each other close newest first, one per back.
 */
using Xunit;

// The back key and the up arrow go back a screen; the back key first closes what is open on top
public class NavigationTests : GameTest
{
    [Fact]
    public void UpArrowGoesBackAScreen()
    {
        Start();
        Do("ActionBar.OnClickStatistics");
        Assert.Contains("[<]", Screen);

        Do("ActionBar.OnClickUpArrow");

        Assert.StartsWith("== MainMenu ==", Screen);
        Assert.DoesNotContain("[<]", Screen);
    }

    [Fact]
    public void BackGoesBackAScreenAndAtTheMainMenuMovesTheGameToTheBack()
    {
        Start();
        // Settings is opened over a single-player card, so the first back must land on the card,
        // not on the main menu.
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ActionBar.OnClickSettings", "back");
        Assert.StartsWith("== Scorecard ==", Screen);
        Do("back");
        Assert.StartsWith("== MainMenu ==", Screen);

        // Do returns only the lines printed during its commands, so the Android call shows up in
        // that string, and the up arrow's string must lack it.
        Assert.Contains("Android: currentActivity.moveTaskToBack(True)", Do("back"));
        Assert.DoesNotContain("moveTaskToBack", Do("ActionBar.OnClickUpArrow"));
    }

    [Fact]
    public void BackFirstClosesThePopupThenTheUpgradePopupThenTheColorPicker()
    {
        Start();
        // Three overlays stack in turn: the theme colour picker, the upgrade popup from the cart,
        // then the restoration popup from its restore button.
        Do("ActionBar.OnClickSettings", "SettingsAndInfo.OnClickThemeColorButton", "ActionBar.OnClickCart", "UpgradePopup.OnClickRestore");
        Assert.Contains("Restoration", Screen);

        // Each back removes only the topmost overlay, so the one beneath is still on screen after
        // it.
        Do("back");
        Assert.DoesNotContain("Restoration", Screen);
        Assert.Contains("Premium Upgrade", Screen);
        Do("back");
        Assert.DoesNotContain("Premium Upgrade", Screen);
        Assert.Contains("Pick a color", Screen);
        Do("back");
        Assert.DoesNotContain("Pick a color", Screen);
        Assert.StartsWith("== SettingsAndInfo ==", Screen);
        Do("back");
        Assert.StartsWith("== MainMenu ==", Screen);
    }
}
