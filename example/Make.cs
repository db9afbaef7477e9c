using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds scene objects the way the editor would lay them out: plain objects in world units, UI
/// objects in screen pixels, placeholder art named after what it shows.
/// </summary>
public static class Make
{
    /// <summary>A plain object at (x, y) under parent.</summary>
    public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>An object with a SpriteRenderer showing a blank sprite called name.</summary>
    public static GameObject Sprite(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = Obj(name, parent, x, y);
        go.AddComponent<SpriteRenderer>().sprite = Art(name);
        return go;
    }

    /// <summary>Adds T and sets its fields.</summary>
    public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        var c = go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    /// <summary>A UI object at (x, y) pixels from its parent, w by h pixels.</summary>
    public static GameObject UI(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 40, bool active = true)
    {
        var go = UIObject.Create(name);
        if (parent != null) go.transform.SetParent(parent, false);
        var rt = (RectTransform)go.transform;
        rt.localPosition = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(w, h);
        go.SetActive(active);
        return go;
    }

    /// <summary>The canvas filling the screen, its origin at the lower left corner.</summary>
    public static Canvas Canvas(string name = "Canvas")
    {
        var canvas = UI(name, null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height).AddComponent<Canvas>();
        canvas.transform.localPosition = Vector3.zero;
        ((RectTransform)canvas.transform).pivot = Vector2.zero;
        return canvas;
    }

    /// <summary>A Text, translated from key when one is given.</summary>
    public static Text Text(string name, Transform parent, string key = null, float x = 0, float y = 0, bool active = true)
    {
        var go = UI(name, parent, x, y, 300, 40, active);
        var text = go.AddComponent<Text>();
        if (key != null) go.AddComponent<TextFieldI18N>().I18NKey = key;
        return text;
    }

    /// <summary>An Image with a blank sprite called name.</summary>
    public static Image Image(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        var image = UI(name, parent, x, y, 100, 100, active).AddComponent<Image>();
        image.sprite = Art(name);
        return image;
    }

    /// <summary>A button calling onClick, with a translated label when a key is given.</summary>
    public static Button Button(string name, Transform parent, UnityAction onClick, string labelKey = null, float x = 0, float y = 0, bool active = true)
    {
        var go = UI(name, parent, x, y, 200, 60, active);
        go.AddComponent<Image>().sprite = Art(name);
        var button = go.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        if (labelKey != null) Text(name + "Label", go.transform, labelKey);
        return button;
    }

    /// <summary>An empty panel object, hidden unless active.</summary>
    public static GameObject Panel(string name, Transform parent, bool active = false) => UI(name, parent, 0, 0, 600, 800, active);

    /// <summary>Blank placeholder art.</summary>
    public static Sprite Art(string name) => new Sprite { name = name };

    /// <summary>A silent clip.</summary>
    public static AudioClip Clip(string name) => new AudioClip { name = name };
}
