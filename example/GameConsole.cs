// Turns typed commands into what a player's taps would do, runs the game until it rests, and
// prints the screen as text: the open screen's visible texts, the dice, the popup and the bar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameConsole
{
    /// <summary>
    /// Program prints this at the start, and so does the help command. The form before each dash is
    /// what Execute and Tap accept.
    /// </summary>
    public const string Help =
        "Commands, one a line:\n" +
        "  Component.Handler [arg]   tap a handler, as a button's On Click does (arg: int, true/false, text or #RRGGBB)\n" +
        "  press Name [n]            press the n-th visible button or toggle of that name (saved games: SavedGame, RemoveButton)\n" +
        "  type Name text            type into an input field\n" +
        "  back | pause | resume | wait seconds | screen | help | quit";

    /// <summary>
    /// All lookups go through this scene: Find gives visible objects by name, Roots feeds the tree
    /// walks and Get returns a component.
    /// </summary>
    private readonly GameScene mScene;

    public GameConsole(GameScene scene)
    {
        mScene = scene;
    }

    // Runs one command and the game until it rests; false once the player quits
    public bool Execute(string line)
    {
        // Splits into at most two parts, the command word and the rest. The rest keeps its inner
        // spaces, so type can pass text such as my name whole.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // A blank line neither changes the game nor runs it.
        if (words.Length == 0)
            return true;
        string rest = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            // Quit and help return before the game runs, and the false from quit ends the caller's
            // loop.
            case "quit":
                Engine.Quit();
                return false;
            case "help":
                Engine.Print(Help);
                return true;
            // Screen only lets the game settle, so the caller's next printout shows the settled
            // screen.
            case "screen":
                break;
            case "back":
                Engine.PressKey(KeyCode.Escape);
                break;
            case "pause":
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            case "wait":
                // Waits one second when no number is given. The invariant culture parses 0.5 the
                // same in every locale, and text that is no number throws FormatException out of
                // Execute.
                Engine.Wait(float.Parse(rest ?? "1", CultureInfo.InvariantCulture));
                break;
            case "press":
                Press(rest ?? string.Empty);
                break;
            case "type":
                Type(rest ?? string.Empty);
                break;
            default:
                Tap(words[0], rest);
                break;
        }
        // Every command that gets this far lets the game run until it rests before returning, even
        // an unknown one.
        Engine.RunUntilIdle();
        return true;
    }

    private void Press(string rest)
    {
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The optional second word is a one-based count among objects of that name and defaults to
        // 1, so press SavedGame 2 picks the second. A count that is no number throws
        // FormatException.
        GameObject obj = words.Length > 0 ? mScene.Find(words[0], words.Length > 1 ? int.Parse(words[1]) : 1) : null;
        // The popup check comes first, so a covered button reports that it is blocked instead of
        // firing. A toggle is flipped through isOn, which raises its value-changed event as a tap
        // would.
        if (obj != null && !Reaches(obj))
            Engine.Print("'" + words[0] + "' is behind a popup");
        else if (obj != null && obj.GetComponent<Button>() != null)
            obj.GetComponent<Button>().onClick.Invoke();
        else if (obj != null && obj.GetComponent<Toggle>() != null)
            obj.GetComponent<Toggle>().isOn = !obj.GetComponent<Toggle>().isOn;
        else
            Engine.Print("No visible button or toggle '" + rest + "'");
    }

    private void Type(string rest)
    {
        // No empty entries are dropped, so everything after the first space is kept as typed, and
        // type Name alone clears the field.
        string[] words = rest.Split(' ', 2);
        GameObject obj = mScene.Find(words[0]);
        if (obj != null && !Reaches(obj))
            Engine.Print("'" + words[0] + "' is behind a popup");
        else if (obj != null && obj.GetComponent<InputField>() != null)
            obj.GetComponent<InputField>().text = words.Length > 1 ? words[1] : string.Empty;
        else
            Engine.Print("No visible input field '" + words[0] + "'");
    }

    // A tap reaches only the front: the popups' background while it shows, else the upgrade popup while it is open
    private bool Reaches(GameObject obj)
    {
        // A found Background wins over the upgrade popup. With neither showing, every object can
        // be reached.
        GameObject front = mScene.Find("Background") ?? (UpgradePopup.Instance.IsOpen ? UpgradePopup.Instance.gameObject : null);
        // GetComponentsInChildren includes the front object itself, so it counts as reachable.
        return front == null || front.GetComponentsInChildren<Transform>().Contains(obj.transform);
    }

    private void Tap(string handler, string arg)
    {
        string[] names = handler.Split('.');
        // A handler without exactly one dot finds no target. The search takes the first behaviour,
        // root by root, whose class name matches. Inactive objects are skipped, so the closed
        // upgrade popup cannot be tapped, while closed screens, which only hide their canvas,
        // still can.
        MonoBehaviour target = names.Length != 2 ? null : mScene.Roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>())
            .FirstOrDefault(b => b.GetType().Name == names[0]);
        // Whether an argument is given picks the overload, so SinglePlayer.OnClickPlay 2 needs a
        // public OnClickPlay with one parameter. IsHandler drops members declared outside the
        // allowed types.
        MethodInfo method = target?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == names[1] && m.GetParameters().Length == (arg == null ? 0 : 1) && IsHandler(m));
        if (method == null)
        {
            Engine.Print("Unknown command '" + handler + "' (help lists the commands)");
            return;
        }
        // The single argument is converted to the parameter's type, and a parameterless handler
        // receives null.
        object[] args = arg == null ? null : new[] { Convert(arg, method.GetParameters()[0].ParameterType) };
        try
        {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            // Rethrows the handler's own exception with its original stack trace instead of the
            // reflection wrapper.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    // The game's own scripts, and the colour picker as the settings screen's picker calls it; no other stand-in's member
    private static bool IsHandler(MethodInfo method)
    {
        return method.DeclaringType.Assembly == typeof(Scorecard).Assembly || (method.DeclaringType == typeof(HSVPicker) && method.Name == "AssignColor");
    }

    private static object Convert(string arg, Type type)
    {
        if (type == typeof(Color))
        {
            // The leading # is optional. #FF8000 gives 0xFF8000: red is 255/255 = 1, green is
            // 128/255 ≈ 0.502 and blue is 0. Alpha is always 1.
            int rgb = int.Parse(arg.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1f);
        }
        // Other types go through ChangeType: 3 becomes an int, true a bool, and text stays a
        // string. Text that cannot convert throws.
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    // The screen as text: every visible part of the scene, a line per element or row
    public string Screen()
    {
        var lines = new List<string>();
        // Roots that IsShown rejects are skipped. A shown root that yields no line gets no heading
        // either.
        foreach (GameObject root in mScene.Roots.Where(GameScene.IsShown))
        {
            var part = new List<string>();
            Print(root, part);
            if (part.Count > 0)
            {
                lines.Add("== " + root.name + " ==");
                lines.AddRange(part);
            }
        }
        return string.Join("\n", lines);
    }

    private void Print(GameObject obj, List<string> lines)
    {
        List<GameObject> children = Children(obj);
        // A canvas is never flattened, so each screen lists its parts. Any other object that is a
        // leaf, or whose children are all leaves, becomes one line.
        if (obj.GetComponent<Canvas>() == null && (IsLeaf(obj) || children.All(IsLeaf)))
        {
            string text = Flatten(obj);
            if (text.Length > 0)
                lines.Add(text);
            return;
        }
        string own = Describe(obj);
        if (own != null)
            lines.Add(own);
        foreach (GameObject child in children)
        {
            Print(child, lines);
        }
    }

    private static List<GameObject> Children(GameObject obj)
    {
        // Only direct children are returned, and only active ones, so hidden parts never print.
        return obj.GetComponentsInChildren<Transform>().Where(t => t.parent == obj.transform && t.gameObject.activeSelf)
            .Select(t => t.gameObject).ToList();
    }

    private static bool IsLeaf(GameObject obj)
    {
        // Buttons, toggles and dice count as leaves even when they have children, so their labels
        // fold into their own line.
        return obj.GetComponent<Button>() != null || obj.GetComponent<Toggle>() != null || IsDie(obj) || Children(obj).Count == 0;
    }

    private static bool IsDie(GameObject obj)
    {
        // Matches exactly Die1 to Die5, and Describe turns the digit into an index from 0 to 4.
        return Regex.IsMatch(obj.name, "^Die[1-5]$");
    }

    // The object and what it holds, on one line
    private string Flatten(GameObject obj)
    {
        // A die's children are not listed, because its summary stands for all of them.
        if (IsDie(obj))
            return Describe(obj);
        if (obj.GetComponent<Toggle>() != null)
            return (obj.GetComponent<Toggle>().isOn ? "[x] " : "[ ] ") + string.Join(" ", Children(obj).Select(Flatten));
        var parts = new List<string> { Describe(obj) };
        parts.AddRange(Children(obj).Select(Flatten));
        string text = string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
        // Empty parts are dropped before joining. A button with no visible image of its own, whose
        // label reads Play, prints as [Play].
        return obj.GetComponent<Button>() != null ? "[" + text + "]" : text;
    }

    // What the object itself shows, or null
    private string Describe(GameObject obj)
    {
        if (IsDie(obj))
            return DescribeDie(int.Parse(obj.name.Substring(3)) - 1, obj);
        var text = obj.GetComponent<TextMeshProUGUI>();
        if (text != null)
        {
            // Rich-text tags are stripped, so <b>Roll</b> shows as Roll. Text made only of tags
            // counts as empty.
            string shown = Regex.Replace(text.text, "<[^>]*>", string.Empty);
            if (shown.Length == 0)
                return null;
            // Only an exact style matches, so bold and italic together is neither and prints
            // plain.
            return text.fontStyle == FontStyles.Italic ? "(" + shown + ")" : text.fontStyle == FontStyles.Bold ? "*" + shown + "*" : shown;
        }
        var input = obj.GetComponent<InputField>();
        if (input != null)
            return obj.name + ": [" + input.text + "]";
        var image = obj.GetComponent<Image>();
        if (image == null || image.color.a == 0f)
            return null;
        string sprite = image.sprite != null ? image.sprite.name : null;
        // A pure white image is an untinted sprite. Below half alpha it reads as dimmed, otherwise
        // as its sprite name, which may be null.
        if (image.color.r == 1f && image.color.g == 1f && image.color.b == 1f)
            return image.color.a < 0.5f ? "(dimmed)" : sprite;
        // A tinted image adds its color, as in Frame #FF8000. Trim removes the space when there is
        // no sprite.
        return (sprite + " " + Hex(image.color)).Trim();
    }

    // A die: its face and color, and whether it is held; blank before the first roll
    private string DescribeDie(int index, GameObject die)
    {
        var commands = mScene.Get<ScorecardCommands>();
        // The die is blank while the second Image found in its hierarchy is fully transparent.
        // Otherwise ScorecardCommands gives the value, the color and the held state for the same
        // index.
        if (die.GetComponentsInChildren<Image>()[1].color.a == 0f)
            return "[ ]";
        return "[" + commands.GetDieValue(index) + " color " + commands.GetDieColor(index) + (commands.IsDieSelected(index) ? " held" : string.Empty) + "]";
    }

    private static string Hex(Color color)
    {
        return "#" + Channel(color.r) + Channel(color.g) + Channel(color.b);
    }

    private static string Channel(float value)
    {
        // Rounds to the nearest step and prints two uppercase hex digits. For example, 0.5 × 255 =
        // 127.5 rounds to even, giving 128, which prints as 80.
        return ((int)Math.Round(value * 255f)).ToString("X2");
    }
}
