/*
 * Options screen that loads saved or mixer-default volumes into the sliders and the mixer. It
 * fills the language dropdown from a fixed table and applies changes live. Language and volumes
 * are written to PlayerPrefs when the component is disabled. The dropdown's option order matches
 * the table's integer keys, and FindLangIndexByKey and OnLangDropDownChange rely on that.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class OptionsController : MonoBehaviour {

    public Dropdown UILanguageDropDown;
    public AudioMixer AudioMixer;
    public Slider EffectsVolumeSlider;
    public Slider MusicVolumeSlider;
    public AudioClip SampleSFX;

    /// <summary>
    /// Maps a dropdown index to a pair of language code and display name.
    /// </summary>
    private Dictionary<int, KeyValuePair<string, string>> _languages;

    private AudioSource _audioSource;
    private float _lastSamplePlay;

    public void GoBack() {
        GameManager.Instance.CurrentLevel = 0;
        SceneManager.LoadScene("Menu");
    }

    void Awake () {
        _audioSource = GetComponent<AudioSource>();
        // Starting the timestamp 0.25s ahead means the sample sound cannot play until about 0.5s
        // after Awake (see OnSoundEffectsSliderChange).
        _lastSamplePlay = Time.time + 0.25f;

        _languages = new Dictionary<int, KeyValuePair<string, string>>();
        _languages.Add(0, new KeyValuePair<string, string>("en-US", "English"));
        _languages.Add(1, new KeyValuePair<string, string>("pt-BR", "Português"));
        _languages.Add(2, new KeyValuePair<string, string>("es-ES", "Español"));

        // float.MinValue marks a volume that was never saved, in which case the mixer's current
        // value is used instead.
        float soundEffectsVolume = PlayerPrefs.GetFloat("Options_EffectsVolume", float.MinValue);
        if (soundEffectsVolume.Equals(float.MinValue)) {
            AudioMixer.GetFloat("SoundEffectsVolume", out soundEffectsVolume);
        }
        
        EffectsVolumeSlider.value = soundEffectsVolume;
        AudioMixer.SetFloat("SoundEffectsVolume", soundEffectsVolume);

        float musicVolume = PlayerPrefs.GetFloat("Options_MusicVolume", float.MinValue);
        if (musicVolume.Equals(float.MinValue)) {
            AudioMixer.GetFloat("MusicVolume", out musicVolume);
        }

        MusicVolumeSlider.value = musicVolume;
        AudioMixer.SetFloat("MusicVolume", musicVolume);

        List<string> languagesName = new List<string>();

        foreach (KeyValuePair<int, KeyValuePair<string, string>> language in _languages) {
            languagesName.Add(language.Value.Value);
        }

        UILanguageDropDown.ClearOptions();
        UILanguageDropDown.AddOptions(languagesName);
        UILanguageDropDown.value = FindLangIndexByKey(I18N.Instance.Lang);
    }

    /// <summary>
    /// Searches the table linearly for a language code and returns its dropdown index, or -1 if the
    /// code is absent.
    /// </summary>
    private int FindLangIndexByKey(string key) {
        foreach (KeyValuePair<int, KeyValuePair<string, string>> language in _languages) {
            if (language.Value.Key.Equals(key)) {
                return language.Key;
            }
        }

        return -1;
    }

    public void OnSoundEffectsSliderChange() {
        AudioMixer.SetFloat("SoundEffectsVolume", EffectsVolumeSlider.value);

        // Throttles the preview sound to at most one play per 0.25 seconds while the slider is
        // being dragged.
        if (Time.time > _lastSamplePlay + 0.25f) {
            _audioSource.PlayOneShot(SampleSFX);
            _lastSamplePlay = Time.time;
        }
    }

    public void OnMusicSliderChange() {
        AudioMixer.SetFloat("MusicVolume", MusicVolumeSlider.value);
    }

    public void OnLangDropDownChange() {
        // Reloads only when the chosen code differs from the active language, then notifies
        // Observer, passing this controller.
        if (_languages[UILanguageDropDown.value].Key != I18N.Instance.Lang) {
            I18N.Instance.LoadLanguage(_languages[UILanguageDropDown.value].Key);
            Observer.Instance.OnLanguageChanged(this);
        }
    }

    /// <summary>
    /// Saving here rather than on every change stores the final values whenever the screen is
    /// disabled, including when GoBack loads another scene.
    /// </summary>
    void OnDisable() {
        PlayerPrefs.SetString("UILang", I18N.Instance.Lang);
        PlayerPrefs.SetFloat("Options_EffectsVolume", EffectsVolumeSlider.value);
        PlayerPrefs.SetFloat("Options_MusicVolume", MusicVolumeSlider.value);
    }
}
