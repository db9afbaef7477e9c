// Stands in for the community PlayerPrefsX script: int/bool arrays and bools in PlayerPrefs, our own encoding.
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>Int arrays as "1,-2,3", bool arrays as "0110", bools as int 0/1, all in PlayerPrefs.</summary>
public static class PlayerPrefsX
{
    /// <summary>The saved ints, or an empty array when the key was never set.</summary>
    public static int[] GetIntArray(string key)
    {
        string s = PlayerPrefs.GetString(key, "");
        return s.Length == 0 ? new int[0] : s.Split(',').Select(v => int.Parse(v, CultureInfo.InvariantCulture)).ToArray();
    }

    public static void SetIntArray(string key, int[] values)
    {
        PlayerPrefs.SetString(key, string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))));
    }

    /// <summary>The saved bools, or an empty array when the key was never set.</summary>
    public static bool[] GetBoolArray(string key)
    {
        return PlayerPrefs.GetString(key, "").Select(c => c == '1').ToArray();
    }

    public static void SetBoolArray(string key, bool[] values)
    {
        PlayerPrefs.SetString(key, new string(values.Select(b => b ? '1' : '0').ToArray()));
    }

    public static bool GetBool(string key)
    {
        return GetBool(key, false);
    }

    public static bool GetBool(string key, bool defaultValue)
    {
        return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) == 1 : defaultValue;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
