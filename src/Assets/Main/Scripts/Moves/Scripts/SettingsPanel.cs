/*
 * Settings panel that fades itself in and out and connects the music and sound sliders, the mute
 * toggles and the language picker to the SaveData and Location objects found by tag. Start hides
 * the panel, applies the saved language and loads the saved volumes into the sliders. Slider
 * changes write the volume to SaveData and swap the on/off icon. The toggles store or restore a
 * last volume and push the result back into the slider, and the language buttons cycle an index
 * that wraps around and then reload text through gl.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : Panel
{
    [SerializeField] private Slider soundSlider;
    [SerializeField] private Slider musicSlider;

    [SerializeField] private Sprite soundOn;
    [SerializeField] private Sprite soundOff;

    [SerializeField] private Sprite musicOn;
    [SerializeField] private Sprite musicOff;

    [SerializeField] private Image soundImage;
    [SerializeField] private Image musicImage;

    //Language
    [SerializeField] private Language lang;

    [System.Serializable]
    public struct Language
    {
        public int langIndex;
        public Sprite[] langImage;
    }

    [SerializeField] private Image langImage;
    [SerializeField] private GetLocation gl;

    private void Start()
    {
        background.alpha = 0;
        panel.alpha = 0;
        SetLangByID(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLanguage(), false);
        
        if (musicSlider != null)
        {
            LoadMusicVolume();
        }

        if (soundSlider != null)
        {
            LoadSoundVolume();
        }
    }

    private void Update()
    {
        if (hasToOpen)
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 1, ref fVelocity, smoothTime);
            // The panel's alpha mirrors the background's, so both fade together.
            panel.alpha = background.alpha;
            if (background.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if (hasToClose)
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 0, ref fVelocity, smoothTime);
            panel.alpha = background.alpha;
            if (background.alpha < 0.01f)
            {
                hasToClose = false;
                // The panel deactivates itself only after the fade-out has finished.
                gameObject.SetActive(false);
            }
        }
    }

    public void OnMusicSchange()
    {
        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        // A zero slider shows the off icon and stores zero without touching the mute-by-button
        // flag.
        if (musicSlider.value == 0)
        {
            musicImage.sprite = musicOff;
            data.SetMusicVolume(musicSlider.value);
        }
        else
        {
            musicImage.sprite = musicOn;
            // Moving the slider above zero clears the mute-by-button flag, so the next toggle
            // press mutes instead of restoring an old volume.
            if (data.GetMusic().mutedByButton)
            {
                data.SetMusicMutedByButton(false);
                data.SetMusicVolume(musicSlider.value);
            }
            else
            {
                data.SetMusicVolume(musicSlider.value);
            }
        }
    }

    public void LoadMusicVolume()
    {
        musicSlider.value = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetMusic().volume;
        // Runs the change handler so the icon and the saved state match the loaded volume.
        OnMusicSchange();
    }

    public void OnSoundSchange()
    {
        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        if (soundSlider.value == 0)
        {
            soundImage.sprite = soundOff;
            data.SetSoundVolume(soundSlider.value);
        }
        else
        {
            soundImage.sprite = soundOn;
            if (data.GetSound().mutedByButton)
            {
                data.SetSoundMutedByButton(false);
                data.SetSoundVolume(soundSlider.value);
            }
            else
            {
                data.SetSoundVolume(soundSlider.value);
            }
        }
    }

    public void LoadSoundVolume()
    {
        soundSlider.value = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetSound().volume;
        OnSoundSchange();
    }

    public void ToggleMusic()
    {
        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        // When muted by the button, this restores the stored last volume; otherwise it records the
        // current volume as the last one, sets zero and marks it muted.
        if (data.GetMusic().mutedByButton)
        {
            data.SetMusicVolume(data.GetMusic().lastVolume);
            data.SetMusicMutedByButton(false);
        }
        else
        {
            data.SetMusicLastVolume();
            data.SetMusicVolume(0);
            data.SetMusicMutedByButton(true);
        }
        // The slider is set to the new volume and the handler keeps the icon in step; a stored
        // last volume of 0 therefore shows the off icon after unmuting.
        musicSlider.value = data.GetMusic().volume;
        OnMusicSchange();
    }

    public void ToggleSound()
    {
        SaveData data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        if (data.GetSound().mutedByButton)
        {
            data.SetSoundVolume(data.GetSound().lastVolume);
            data.SetSoundMutedByButton(false);
        }
        else
        {
            data.SetSoundLastVolume();
            data.SetSoundVolume(0);
            data.SetSoundMutedByButton(true);
        }
        soundSlider.value = data.GetSound().volume;
        OnSoundSchange();
    }

    public void NextLang()
    {
        lang.langIndex++;
        // The index wraps around: with three images, next from 2 goes to 0, and previous from 0
        // goes to 2.
        if (lang.langIndex >= lang.langImage.Length)
        {
            lang.langIndex = 0;
        }
        langImage.sprite = lang.langImage[lang.langIndex];

        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(lang.langIndex);
        gl.Reload();
    }

    public void PrevLang()
    {
        lang.langIndex--;
        if (lang.langIndex < 0)
        {
            lang.langIndex = lang.langImage.Length - 1;
        }
        langImage.sprite = lang.langImage[lang.langIndex];

        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(lang.langIndex);
        gl.Reload();
    }

    public void SetLangByID(int id, bool reWrite = true)
    {
        // Without a language image assigned, the method returns without changing the index or the
        // language.
        if (langImage == null)
        {
            return;
        }
        // Ids at or beyond the image count fall back to language 0; with three images, id 4
        // becomes 0.
        if (id >= lang.langImage.Length)
        {
            id = 0;
        }

        lang.langIndex = id;
        langImage.sprite = lang.langImage[id];

        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(id);
        gl.Reload();
    }
}
