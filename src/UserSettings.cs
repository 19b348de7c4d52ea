/*
 * Reads and writes the player's settings straight through PlayerPrefs, with no cached copy. Each
 * getter asks PlayerPrefs on every call and falls back to a default, and each setter writes its
 * value and saves at once. Booleans are stored as the ints 1 and 0. A color is stored as four
 * floats under its key plus the suffixes R, G, B and A. Dice colors and pass and play names put
 * their index into the key.
 */
using UnityEngine;

// The player's settings, kept in PlayerPrefs
public static class UserSettings
{
	private const string sSoundKey = "Sound";
	private const string sScoreHintsKey = "ScoreHints";
	private const string sAutoShowCardKey = "AutoShowCard";
	private const string sFasterAIKey = "FasterAI";
	private const string sSilentAIKey = "SilentAI";
	private const string sAutoLoginKey = "AutoLogin";
	private const string sThemeColorKey = "ThemeColor";
	/// <summary>
	/// {0} takes the index, so die 2's color lives under DiceColor2R, DiceColor2G, DiceColor2B and
	/// DiceColor2A.
	/// </summary>
	private const string sDiceColorKey = "DiceColor{0}";
	private const string sPassAndPlayNameKey = "PassAndPlayName{0}";

	private static readonly Color sDefaultThemeColor = new Color(0.2f, 0.5f, 0.9f, 1f);
	/// <summary>
	/// Five entries, so valid dice indexes run from 0 to 4. These defaults apply until a color is
	/// saved.
	/// </summary>
	private static readonly Color[] sDefaultDiceColors = new Color[]
	{
		new Color(0.9f, 0.2f, 0.2f, 1f), // red
		new Color(0.95f, 0.8f, 0.1f, 1f), // yellow
		new Color(0.2f, 0.7f, 0.3f, 1f), // green
		new Color(0.2f, 0.4f, 0.9f, 1f), // blue
		new Color(0.6f, 0.3f, 0.8f, 1f) // purple
	};


	/// <summary>
	/// Sound, score hints and showing the card are on until turned off, while the faster and silent
	/// computer options start off.
	/// </summary>
	public static bool SoundEnabled { get { return GetBool(sSoundKey, true); } }
	public static bool ScoreHintsEnabled { get { return GetBool(sScoreHintsKey, true); } }
	public static bool AutoShowCardEnabled { get { return GetBool(sAutoShowCardKey, true); } }
	public static bool FasterAIEnabled { get { return GetBool(sFasterAIKey, false); } }
	public static bool SilentAIEnabled { get { return GetBool(sSilentAIKey, false); } }
	// Whether to sign in to Google Play Games at the start, as the player was signed in last time
	public static bool AutoLogin { get { return GetBool(sAutoLoginKey, false); } }
	public static Color ThemeColor { get { return GetColor(sThemeColorKey, sDefaultThemeColor); } }

	public static void SetSoundEnabled(bool value) { SetBool(sSoundKey, value); }
	public static void SetScoreHintsEnabled(bool value) { SetBool(sScoreHintsKey, value); }
	public static void SetAutoShowSetting(bool value) { SetBool(sAutoShowCardKey, value); }
	public static void SetFasterAIEnabled(bool value) { SetBool(sFasterAIKey, value); }
	public static void SetSilentAIEnabled(bool value) { SetBool(sSilentAIKey, value); }
	public static void SetAutoLogin(bool value) { SetBool(sAutoLoginKey, value); }
	public static void SetThemeColor(Color color) { SetColor(sThemeColorKey, color); }


	// Dice colors are indexed 0 to 4
	public static Color GetDiceColor(int index)
	{
		// The default is looked up before any saved value is read, so an index outside 0 to 4
		// throws IndexOutOfRangeException even when that color was saved.
		return GetColor(string.Format(sDiceColorKey, index), sDefaultDiceColors[index]);
	}

	public static void SetDiceColor(int index, Color color)
	{
		SetColor(string.Format(sDiceColorKey, index), color);
	}

	public static void ResetDiceColors()
	{
		// Each default is written out as a saved value instead of deleting the keys, so the saved
		// keys exist afterwards.
		for (int i = 0; i < sDefaultDiceColors.Length; i++)
		{
			SetDiceColor(i, sDefaultDiceColors[i]);
		}
	}


	// Returns the saved name of a pass and play player, or if there is none,
	// a default name when useDefault is set and an empty name otherwise
	public static string GetPassAndPlayName(int index, bool useDefault)
	{
		string name = PlayerPrefs.GetString(string.Format(sPassAndPlayNameKey, index), string.Empty);
		// A saved empty name counts as no name, so index 1 with useDefault gives "Player 2".
		// Without useDefault it stays empty.
		if (name == string.Empty && useDefault)
			name = "Player " + (index + 1);
		return name;
	}

	public static void SetPassAndPlayNames(string one, string two, string three, string four)
	{
		PlayerPrefs.SetString(string.Format(sPassAndPlayNameKey, 0), one);
		PlayerPrefs.SetString(string.Format(sPassAndPlayNameKey, 1), two);
		PlayerPrefs.SetString(string.Format(sPassAndPlayNameKey, 2), three);
		PlayerPrefs.SetString(string.Format(sPassAndPlayNameKey, 3), four);
		// All four names are written in one call, and an empty string stands for a player with no
		// name.
		PlayerPrefs.Save();
	}


	private static bool GetBool(string key, bool defaultValue)
	{
		// Only a stored 1 reads as true, so any other stored int reads as false.
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	private static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		PlayerPrefs.Save();
	}

	private static Color GetColor(string key, Color defaultColor)
	{
		// Only the R key decides whether the color was saved. With R present, a missing G, B or A
		// comes back from GetFloat as 0.
		if (!PlayerPrefs.HasKey(key + "R"))
			return defaultColor;
		return new Color(PlayerPrefs.GetFloat(key + "R"), PlayerPrefs.GetFloat(key + "G"), PlayerPrefs.GetFloat(key + "B"), PlayerPrefs.GetFloat(key + "A"));
	}

	private static void SetColor(string key, Color color)
	{
		PlayerPrefs.SetFloat(key + "R", color.r);
		PlayerPrefs.SetFloat(key + "G", color.g);
		PlayerPrefs.SetFloat(key + "B", color.b);
		PlayerPrefs.SetFloat(key + "A", color.a);
		// Saved after every color, as SetBool does after every flag, so each setting is on disk as
		// soon as it changes.
		PlayerPrefs.Save();
	}
}
