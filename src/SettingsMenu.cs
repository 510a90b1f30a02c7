/*
 * Drives a settings screen with three panels: five volume sliders feed an audio mixer and player
 * preferences, while a toggle and two dropdowns set fullscreen, quality level and resolution.
 * Awake loads stored volumes into the sliders and mixer, fills the other controls from the current
 * screen state, and only then attaches change handlers, so setup does not fire them. Each volume
 * handler updates the mixer, its label and the preference, then restarts a timer that Update uses
 * to write preferences to disk once changes stop.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] GameObject audioSubmenu;
    [SerializeField] GameObject audioBtnHighlight;
    [SerializeField] AudioMixer audioMixer;
    [SerializeField] Slider masterVolumeSlider;
    [SerializeField] Slider musicVolumeSlider;
    [SerializeField] Slider sfxVolumeSlider;
    [SerializeField] Slider ambianceVolumeSlider;
    [SerializeField] Slider menuVolumeSlider;
    [SerializeField] float saveDelay = 1f;
    [SerializeField] TMP_Text masterVolumeNumber;
    [SerializeField] TMP_Text musicVolumeNumber;
    [SerializeField] TMP_Text sfxVolumeNumber;
    [SerializeField] TMP_Text ambianceVolumeNumber;
    [SerializeField] TMP_Text menuVolumeNumber;
    /// <summary>
    /// Seconds since the last volume change; float.MaxValue means no save is pending, so Update
    /// skips until a handler resets it to zero.
    /// </summary>
    float saveTime = float.MaxValue;

    [Header("Visuals")]
    [SerializeField] GameObject visualsSubmenu;
    [SerializeField] GameObject visualsBtnHighlight;
    [SerializeField] Toggle fullScreen;
    [SerializeField] TMP_Dropdown quality;
    [SerializeField] TMP_Dropdown resolutionsDropdown;
    /// <summary>
    /// Resolutions with duplicate sizes removed, in the same order as the dropdown options, so a
    /// dropdown index indexes this array directly.
    /// </summary>
    Resolution[] resolutions;

    [Header("Controls")]
    [SerializeField] GameObject controlsSubmenu;
    [SerializeField] GameObject controlsBtnHighlight;

    GameObject storedSelection;

    #region Submenus
    /// <summary>
    /// Each submenu method shows its own panel and highlight and hides the other two of each.
    /// </summary>
    public void ToAudioSubmenu()
    {
        audioSubmenu.SetActive(true);

        controlsSubmenu.SetActive(false);
        visualsSubmenu.SetActive(false);

        audioBtnHighlight.SetActive(true);

        visualsBtnHighlight.SetActive(false);
        controlsBtnHighlight.SetActive(false);
    }

    public void ToVisualsSubmenu()
    {
        visualsSubmenu.SetActive(true);

        audioSubmenu.SetActive(false);
        controlsSubmenu.SetActive(false);

        visualsBtnHighlight.SetActive(true);

        audioBtnHighlight.SetActive(false);
        controlsBtnHighlight.SetActive(false);
    }

    public void ToControlsSubmenu()
    {
        controlsSubmenu.SetActive(true);

        audioSubmenu.SetActive(false);
        visualsSubmenu.SetActive(false);

        controlsBtnHighlight.SetActive(true);

        audioBtnHighlight.SetActive(false);
        visualsBtnHighlight.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Applies each stored volume, default 50, to the slider, label and mixer. Setting a slider
    /// value raises its change event, so a call after Awake also reruns the handlers and restarts
    /// the save timer.
    /// </summary>
    public void LoadSettings()
    {
        int masterVolume = PlayerPrefs.GetInt("volume_master", 50);
        masterVolumeSlider.value = masterVolume;
        masterVolumeNumber.text = masterVolume.ToString();
        audioMixer.SetFloat("MasterVolume", SliderToMixerVolume(masterVolume));

        int musicVolume = PlayerPrefs.GetInt("volume_music", 50);
        musicVolumeSlider.value = musicVolume;
        musicVolumeNumber.text = musicVolume.ToString();
        audioMixer.SetFloat("MusicVolume", SliderToMixerVolume(musicVolume));

        int sfxVolume = PlayerPrefs.GetInt("volume_sfx", 50);
        sfxVolumeSlider.value = sfxVolume;
        sfxVolumeNumber.text = sfxVolume.ToString();
        audioMixer.SetFloat("SfxVolume", SliderToMixerVolume(sfxVolume));

        int ambianceVolume = PlayerPrefs.GetInt("volume_ambiance", 50);
        ambianceVolumeSlider.value = ambianceVolume;
        ambianceVolumeNumber.text = ambianceVolume.ToString();
        audioMixer.SetFloat("AmbianceVolume", SliderToMixerVolume(ambianceVolume));

        int menuVolume = PlayerPrefs.GetInt("volume_menu", 50);
        menuVolumeSlider.value = menuVolume;
        menuVolumeNumber.text = menuVolume.ToString();
        audioMixer.SetFloat("UiVolume", SliderToMixerVolume(menuVolume));
    }

    private void Awake()
    {
        LoadSettings();

        masterVolumeSlider.onValueChanged.AddListener(MasterVolumeChanged);
        musicVolumeSlider.onValueChanged.AddListener(MusicVolumeChanged);
        sfxVolumeSlider.onValueChanged.AddListener(SfxVolumeChanged);
        ambianceVolumeSlider.onValueChanged.AddListener(AmbianceVolumeChanged);
        menuVolumeSlider.onValueChanged.AddListener(MenuVolumeChanged);

        fullScreen.isOn = Screen.fullScreen;
        fullScreen.onValueChanged.AddListener(FullScreenChanged);

        // The dropdown index is used as the quality level itself, so its options must follow the
        // order of the project's quality levels.
        quality.value = QualitySettings.GetQualityLevel();
        quality.RefreshShownValue();
        quality.onValueChanged.AddListener(QualityChanged);

        GetDistinctResolutions();
        resolutionsDropdown.ClearOptions();
        // Stays 0 when no size matches the current resolution, so the first option is shown.
        int initialResIndex = 0;
        List<string> resOptions = new List<string>();
        for (int i = 0; i < resolutions.Length; i++)
        {
            string resString = $"{resolutions[i].width} x {resolutions[i].height}";
            resOptions.Add(resString);
            // Only one entry can match, since sizes are distinct.
            if (resolutions[i].width == Screen.currentResolution.width &&
                resolutions[i].height == Screen.currentResolution.height)
            {
                initialResIndex = i;
            }
        }
        resolutionsDropdown.AddOptions(resOptions);
        resolutionsDropdown.value = initialResIndex;
        resolutionsDropdown.RefreshShownValue();
        resolutionsDropdown.onValueChanged.AddListener(ChangeResolution);
    }

    void ChangeResolution(int index)
    {
        Resolution res = resolutions[index];
        Screen.SetResolution(res.width, res.height, Screen.fullScreen);
    }

    void QualityChanged(int val)
    {
        QualitySettings.SetQualityLevel(val);
    }

    void FullScreenChanged(bool val)
    {
        Screen.fullScreen = val;
    }

    private void Update()
    {
        // After a handler sets saveTime to 0, time accumulates until it reaches saveDelay, saves
        // once, then stays above the limit until the next change. With saveDelay 1, changes at 0s
        // and 0.6s give a single save near 1.6s.
        if (saveTime < saveDelay)
        {
            saveTime += Time.deltaTime;
            if (saveTime >= saveDelay)
            {
                PlayerPrefs.Save();
            }
        }
    }

    void MasterVolumeChanged(float val)
    {
        audioMixer.SetFloat("MasterVolume", SliderToMixerVolume(val));
        masterVolumeNumber.text = Mathf.RoundToInt(val).ToString();
        PlayerPrefs.SetInt("volume_master", Mathf.RoundToInt(val));

        // Restarts the delay so a drag writes to disk once, after it stops.
        saveTime = 0;
    }

    void MusicVolumeChanged(float val)
    {
        audioMixer.SetFloat("MusicVolume", SliderToMixerVolume(val));
        musicVolumeNumber.text = Mathf.RoundToInt(val).ToString();
        PlayerPrefs.SetInt("volume_music", Mathf.RoundToInt(val));

        saveTime = 0;
    }

    void SfxVolumeChanged(float val)
    {
        audioMixer.SetFloat("SfxVolume", SliderToMixerVolume(val));
        sfxVolumeNumber.text = Mathf.RoundToInt(val).ToString();
        PlayerPrefs.SetInt("volume_sfx", Mathf.RoundToInt(val));

        saveTime = 0;
    }

    void AmbianceVolumeChanged(float val)
    {
        audioMixer.SetFloat("AmbianceVolume", SliderToMixerVolume(val));
        ambianceVolumeNumber.text = Mathf.RoundToInt(val).ToString();
        PlayerPrefs.SetInt("volume_ambiance", Mathf.RoundToInt(val));

        saveTime = 0;
    }

    void MenuVolumeChanged(float val)
    {
        audioMixer.SetFloat("UiVolume", SliderToMixerVolume(val));
        menuVolumeNumber.text = Mathf.RoundToInt(val).ToString();
        PlayerPrefs.SetInt("volume_menu", Mathf.RoundToInt(val));

        saveTime = 0;
    }

    /// <summary>
    /// Maps a linear slider value to a decibel level with 50 as unity: 50 gives about 0, 100 about
    /// +6, 25 about -6. The 0.001 offset keeps Log10 off zero, so 0 yields -60 rather than negative
    /// infinity.
    /// </summary>
    float SliderToMixerVolume(float val)
    {
        return (Mathf.Log10((val / 50f) + 0.001f) * 20f);
    }

    /// <summary>
    /// Keeps the first entry for each width and height from Screen.resolutions in original order,
    /// dropping entries that differ only in other properties such as refresh rate.
    /// </summary>
    void GetDistinctResolutions()
    {
        List<Resolution> distinctRes = new List<Resolution>();
        
        foreach (Resolution res in Screen.resolutions)
        {
            bool isNew = true;
            foreach (Resolution r in distinctRes)
            {
                if (res.width == r.width && res.height == r.height)
                {
                    isNew = false;
                    break;
                }
            }
            if (isNew) distinctRes.Add(res);
        }

        resolutions = distinctRes.ToArray();
    }

    /// <summary>
    /// Saves and clears the current UI selection; ReturnStoredSelection restores it, or selects
    /// nothing if nothing was stored.
    /// </summary>
    public void StoreSelection()
    {
        storedSelection = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void ReturnStoredSelection()
    {
        EventSystem.current.SetSelectedGameObject(storedSelection);
    }
}
