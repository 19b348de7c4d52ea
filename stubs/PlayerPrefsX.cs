// Stand-in for PlayerPrefsX (arrays in PlayerPrefs): int and string arrays kept in PlayerPrefs
// under a key, written as JSON strings, so they outlive a restart as PlayerPrefs do.
using System.Text.Json;
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetIntArray(string key, int[] value)
    {
        PlayerPrefs.SetString(key, JsonSerializer.Serialize(value));
    }

    public static int[] GetIntArray(string key)
    {
        return PlayerPrefs.HasKey(key) ? JsonSerializer.Deserialize<int[]>(PlayerPrefs.GetString(key)) : new int[0];
    }

    // Without the key, an array of defaultSize filled with defaultValue
    public static int[] GetIntArray(string key, int defaultValue, int defaultSize)
    {
        if (PlayerPrefs.HasKey(key))
            return GetIntArray(key);

        int[] array = new int[defaultSize];
        for (int i = 0; i < defaultSize; i++)
        {
            array[i] = defaultValue;
        }
        return array;
    }

    public static void SetStringArray(string key, string[] value)
    {
        PlayerPrefs.SetString(key, JsonSerializer.Serialize(value));
    }

    public static string[] GetStringArray(string key)
    {
        return PlayerPrefs.HasKey(key) ? JsonSerializer.Deserialize<string[]>(PlayerPrefs.GetString(key)) : new string[0];
    }
}
