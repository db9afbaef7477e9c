/*
 * Loads a language file from Resources into a key/value table, one key=value pair per line, and
 * serves lookups from that table. LoadLanguage must run before Get.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class I18N : SingletonMonoBehaviour<I18N> {
    Dictionary<string, string> fields;
    private bool _loaded = false;
    private string _lang;

    public bool Loaded { get { return _loaded; } }
    public string Lang { get { return _lang; } }

    void Awake() {
        fields = new Dictionary<string, string>();
    }

    public void LoadLanguage(string lang) {
        fields.Clear();

        var file = (TextAsset)Resources.Load("I18N/" + lang);

        var lines = file.text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++) {
            // Lines without '=' or starting with '#' are skipped. The key is everything before the
            // first '=', so a value may contain more '=' signs, and a literal \n in a value
            // becomes a newline.
            if (lines[i].IndexOf("=") >= 0 && !lines[i].StartsWith("#")) {
                string key = lines[i].Substring(0, lines[i].IndexOf('='));
                string value = lines[i].Substring(lines[i].IndexOf('=') + 1, lines[i].Length - lines[i].IndexOf('=') - 1).Replace("\\n", Environment.NewLine);

                // A key repeated in the file makes Add throw, which leaves Loaded false.
                fields.Add(key, value);
            }
        }

        _loaded = true;
        _lang = lang;
    }

    public string Get(string key) {
        return fields[key];
    }
}
