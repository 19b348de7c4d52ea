using Xunit;

// The back key and the up arrow go back a screen; the back key first closes what is open on top
public class NavigationTests : GameTest
{
    [Theory]
    [InlineData("MainMenu.OnClickSinglePlayer", "SinglePlayer")]
    [InlineData("MainMenu.OnClickPassAndPlay", "PassAndPlay")]
    [InlineData("MainMenu.OnClickHowToPlay", "HowToPlay")]
    [InlineData("ActionBar.OnClickSettings", "SettingsAndInfo")]
    [InlineData("ActionBar.OnClickStatistics", "StatisticsScreen")]
    public void BackAndUpArrowReturnToTheMainMenu(string open, string screen)
    {
        Start();
        Do(open);
        Assert.StartsWith("== " + screen + " ==", Screen);
        Do("back");
        Assert.StartsWith("== MainMenu ==", Screen);

        Do(open, "ActionBar.OnClickUpArrow");
        Assert.StartsWith("== MainMenu ==", Screen);
        Assert.DoesNotContain("[<]", Screen);
    }

    [Fact]
    public void BackGoesBackAScreenAndAtTheMainMenuMovesTheGameToTheBack()
    {
        Start();
        Do("MainMenu.OnClickSinglePlayer", "SinglePlayer.OnClickPlay 1", "ActionBar.OnClickSettings", "back");
        Assert.StartsWith("== Scorecard ==", Screen);
        Do("back");
        Assert.StartsWith("== MainMenu ==", Screen);

        Assert.Contains("Android: currentActivity.moveTaskToBack(True)", Do("back"));
        Assert.DoesNotContain("moveTaskToBack", Do("ActionBar.OnClickUpArrow"));
    }

    [Fact]
    public void BackFirstClosesThePopupThenTheUpgradePopupThenTheColorPicker()
    {
        Start();
        Do("ActionBar.OnClickSettings", "SettingsAndInfo.OnClickThemeColorButton", "ActionBar.OnClickCart", "UpgradePopup.OnClickRestore");
        Assert.Contains("Restoration", Screen);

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
