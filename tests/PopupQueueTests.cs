/*
 * Tests how PopupManager queues popups by reading the shown window and the callbacks each popup
 * runs. Each popup's button and hidden actions append to mCalls, and each test checks both the
 * window text and the order of those calls. The constructor starts the scene before every test, so
 * no popup is shown at first.
 */
using System.Collections.Generic;
using Xunit;

// PopupManager's queue: which popup shows, which waits, which is dropped, and its buttons
public class PopupQueueTests : GameTest
{
    /// <summary>
    /// Entries read as title plus button number, or title plus "hidden" when a popup goes without a
    /// click.
    /// </summary>
    private readonly List<string> mCalls = new List<string>();

    public PopupQueueTests()
    {
        Start();
    }

    private PopupManager Popups { get { return Scene.Get<PopupManager>(); } }

    private int Create(string title, PopupManager.Importance importance, int buttons = PopupManager.Template.OkButton)
    {
        // All three labels and actions are passed whatever the template; the window shows only the
        // labels its template uses, so OkButton gives "First One".
        return Popups.CreatePopup(buttons, importance, title, "", "One", () => mCalls.Add(title + " 1"), "Two", () => mCalls.Add(title + " 2"),
            "Three", () => mCalls.Add(title + " 3"), () => mCalls.Add(title + " hidden"));
    }

    private string Shown { get { return Text("Window"); } }

    [Fact]
    public void StandardPopupsShowOneAfterAnother()
    {
        Create("First", PopupManager.Importance.Standard);
        Create("Second", PopupManager.Importance.Standard);
        Assert.Equal("First One", Shown);

        Do("PopupManager.OnClickButton 1");
        Assert.Equal("Second One", Shown);
        Do("PopupManager.OnClickButton 1");
        Assert.Null(Shown);
        Assert.Equal(new[] { "First 1", "Second 1" }, mCalls);
    }

    [Fact]
    public void AlwaysOnTopShowsOverOthersAndKeepsTheFirstOnTop()
    {
        Create("Standard", PopupManager.Importance.Standard);
        // AlwaysOnTop takes the window at once and pushes the Standard popup back into the queue.
        Create("Top", PopupManager.Importance.AlwaysOnTop);
        Assert.Equal("Top One", Shown);
        Create("Later top", PopupManager.Importance.AlwaysOnTop);
        Assert.Equal("Top One", Shown);

        Do("PopupManager.OnClickButton 1");
        Assert.Equal("Later top One", Shown);
        Do("PopupManager.OnClickButton 1");
        Assert.Equal("Standard One", Shown);
    }

    [Fact]
    public void HideOnBusyIsDroppedWhileAnotherShows()
    {
        // CreatePopup returns -1 for a refused popup: with Idle showing, Busy is dropped at once
        // and only its hidden action runs.
        Assert.NotEqual(-1, Create("Idle", PopupManager.Importance.HideOnBusy));
        Assert.Equal(-1, Create("Busy", PopupManager.Importance.HideOnBusy));

        Assert.Equal("Idle One", Shown);
        Assert.Equal(new[] { "Busy hidden" }, mCalls);
    }

    [Fact]
    public void HideOnBusyOrNewGivesWayToANewerPopup()
    {
        Create("Loading", PopupManager.Importance.HideOnBusyOrNew, PopupManager.Template.Loading);
        Assert.Equal("Loading", Shown);

        // The loading popup gives way instead of queuing; its hidden action runs and it does not
        // return after Newer closes.
        Create("Newer", PopupManager.Importance.Standard);
        Assert.Equal("Newer One", Shown);
        Assert.Equal(new[] { "Loading hidden" }, mCalls);
        Do("PopupManager.OnClickButton 1");
        Assert.Null(Shown);
    }

    [Fact]
    public void ButtonsRunTheirActionsAndBackPressesTheLastButton()
    {
        Create("Three buttons", PopupManager.Importance.Standard, PopupManager.Template.OkCancelHideButton);
        Create("Two buttons", PopupManager.Importance.Standard, PopupManager.Template.OkCancelButton);
        Assert.Equal("Three buttons One Two Three", Shown);

        // Back presses the shown popup's last button, Three; button 2 then closes the second
        // popup, leaving the main menu.
        Do("back");
        Do("PopupManager.OnClickButton 2");

        Assert.Equal(new[] { "Three buttons 3", "Two buttons 2" }, mCalls);
        Assert.Null(Shown);
        Assert.StartsWith("== MainMenu ==", Screen);
    }
}
