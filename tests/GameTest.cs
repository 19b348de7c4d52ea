using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The game keeps its state in statics, as a Unity app does: one scene at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the example does: the scene it builds, driven by the same commands. Each
// player has a phone of their own (a PlayerPrefs file); all share one Play Games folder.
public abstract class GameTest : IDisposable
{
    // The boxes of the card in the order the tests fill them
    public static readonly string[] Boxes = Enumerable.Range(0, 6).Select(i => "Scorecard.OnClickSingleField " + i)
        .Concat(Enumerable.Range(0, 5).Select(i => "Scorecard.OnClickColorField " + i))
        .Concat(Enumerable.Range(0, 9).Select(i => "Scorecard.OnClickVarietyField " + i)).ToArray();

    /// <summary>
    /// A fresh folder for each test, so no test sees the phones or matches another test left
    /// behind; Dispose deletes it.
    /// </summary>
    private readonly string mFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    private StringWriter mOutput = new StringWriter();
    private GameConsole mConsole;

    protected GameScene Scene { get; private set; }
    protected string Player { get; private set; }

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYGAMES_FOLDER", Path.Combine(mFolder, "PlayGames"));
        // Environment settings live for the whole process, so the failing sign-in one test turns
        // on must be cleared here before the next test runs.
        Environment.SetEnvironmentVariable("PLAYGAMES_SIGNIN_FAILS", null);
        // Printed lines are caught here so Do can return them; Dispose puts the console back.
        Engine.Output = mOutput;
    }

    // Starts the app on the player's phone, closing the one running
    protected void Start(string player = "Alice")
    {
        if (Scene != null)
            Engine.Quit();
        Player = player;
        // Set before the scene loads, so the new app reads this player's PlayerPrefs file and Play
        // Games identity.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(mFolder, player + ".json"));
        Environment.SetEnvironmentVariable("PLAYGAMES_PLAYER", player);
        Scene = GameScene.Load();
        // A fixed seed, given after the scene loads, so a test rolls the same dice on every run.
        UnityEngine.Random.InitState(7);
        mConsole = new GameConsole(Scene);
    }

    // Runs the commands; returns the lines printed meanwhile (sounds, links, ads, Play Games)
    protected string Do(params string[] commands)
    {
        // Cleared first, so the result holds only the lines these commands printed.
        mOutput.GetStringBuilder().Clear();
        foreach (string command in commands)
        {
            // A command that does not run fails the test, so a mistyped command is not passed
            // over.
            Assert.True(mConsole.Execute(command));
        }
        return mOutput.ToString();
    }

    protected string Screen { get { return mConsole.Screen(); } }

    protected Scorecard Card { get { return Scene.Get<Scorecard>(); } }

    protected ScorecardCommands Dice { get { return Scene.Get<ScorecardCommands>(); } }

    // A row's texts on the card or a screen, e.g. Text("Ones") is "Ones 3"
    protected string Text(string name, int n = 1)
    {
        GameObject obj = Scene.Find(name, n);
        return obj == null ? null : string.Join(" ", obj.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.gameObject.activeInHierarchy && t.text != "").Select(t => t.text));
    }

    // The score in a box of the card, or -1 while it is empty or shows a hint
    protected int Score(string box)
    {
        var text = Scene.Find(box).transform.FindChild("Score").GetComponent<TextMeshProUGUI>();
        return text.text == "" || text.fontStyle == FontStyles.Italic ? -1 : int.Parse(text.text);
    }

    // Sets the rolled dice to these faces (and colors), as if they had been rolled
    protected void Rig(int[] faces, int[] colors = null)
    {
        // Always five dice, so faces, and colors when given, need at least five entries.
        for (int i = 0; i < 5; i++)
        {
            Dice.SetDieValue(i, faces[i]);
            if (colors != null)
                Dice.SetDieColor(i, colors[i]);
        }
    }

    // Rolls (the dice given, if any), scores the box and ends the turn
    protected void PlayTurn(string box, int[] faces = null, int[] colors = null)
    {
        Do("ScorecardCommands.RollDice");
        if (faces != null)
            Rig(faces, colors);
        Do(box, "ScorecardCommands.EndTurn");
    }

    public void Dispose()
    {
        Engine.Output = Console.Out;
        try
        {
            // A folder that cannot be deleted is left behind rather than failing a test that has
            // already passed.
            Directory.Delete(mFolder, true);
        }
        catch (IOException)
        {
        }
    }
}
