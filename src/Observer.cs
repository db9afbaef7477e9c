/*
 * Relays a language change to any subscribers through one shared event, raised by calling
 * OnLanguageChanged.
 */
using System;
using UnityEngine;

public class Observer : SingletonMonoBehaviour<Observer>
{
    public event EventHandler LanguageChanged;

    public void OnLanguageChanged(object sender)
    {
        if (LanguageChanged == null) return;
        LanguageChanged(sender, EventArgs.Empty);
    }
}
