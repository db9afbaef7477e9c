/*
 * Shows the I18N text for I18NKey in the sibling Text component, set once on Start and again on
 * each Observer language change while enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TextFieldI18N : MonoBehaviour
{
    public string I18NKey;

    private Text _text;

    public void OnEnable()
    {
        Observer.Instance.LanguageChanged += LanguageChanged;
    }

    public void OnDisable()
    {
        Observer.Instance.LanguageChanged -= LanguageChanged;
    }

    private void Awake()
    {
        // Awake caches the Text before Start's first Refresh reads it.
        _text = GetComponent<Text>();
    }

    private void Start()
    {
        Refresh();
    }

    private void LanguageChanged(object sender, EventArgs args)
    {
        Refresh();
    }

    public void Refresh()
    {
        _text.text = I18N.Instance.Get(I18NKey);
    }
}
