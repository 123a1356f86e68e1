/*
 * Shows a splash panel with a timed progress counter, then fades the panel out and starts menu
 * music. Start checks the loaded flag on the Data-tagged LevelDataJson and skips the panel at once
 * if it is set. Otherwise Load counts the percentage up and starts ClosePanelAfter, which lets
 * Update fade the canvas group and set that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Loading : MonoBehaviour
{
    [SerializeField] CanvasGroup cg;
    [SerializeField] float smoothTime = 0.33f;
    float velocityClose;
    bool hasToClose;

    [SerializeField] TMP_Text percentageText;
    [SerializeField] Slider slider;
    [SerializeField] AudioClip menuMusic;
    [SerializeField] AudioClip transitionClip;

    int percentage;
    /// <summary>
    /// Setter only, keeping slider and label in step. The float cast matters: 45/100 in integers is
    /// 0, while the cast gives 0.45.
    /// </summary>
    public int Percentage {
        set 
        {
            percentage = value;
            slider.value = (float)percentage/100;
            percentageText.text = percentage.ToString() + "%";
        }
    }

    void Start()
    {
        // On a repeat visit the panel is skipped and the transition sound plays instead.
        if (GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().loaded)
        {
            PlayMusic();
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(transitionClip, sounds.volume);
            this.gameObject.SetActive(false);
            return;
        }
        Percentage = 29;
        cg.alpha = 1f;
        StartCoroutine(Load());
    }

    // Update is called once per frame
    void Update()
    {
        if (hasToClose)
        {
            // SmoothDamp only approaches 0, so the 0.01 cutoff ends the fade.
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref velocityClose, smoothTime);
            if (cg.alpha < 0.01f)
            {
                hasToClose = false;
                cg.alpha = 0f;
                cg.blocksRaycasts = false;
                GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().loaded = true;
                this.gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator ClosePanelAfter(float time)
    {
        yield return new WaitForSeconds(time);
        hasToClose = true;
    }
    /// <summary>
    /// Purely timed and tracks no real work: 30 to 90 in quick random steps, a 0.3 to 0.7 second
    /// pause, then 90 to 100 more slowly.
    /// </summary>
    public IEnumerator Load()
    {
        int i = 30;
        while (i < 91)
        {
            Percentage = i;
            yield return new WaitForSeconds(Random.Range(0.002f, 0.03f));
            i++;
        }
        yield return new WaitForSeconds(Random.Range(0.3f, 0.7f));
        i = 90;
        while (i < 101)
        {
            Percentage = i;
            yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));
            i++;
        }
        if (percentage >= 100)
        {
            Percentage = 100;
            // The fade starts half a second after 100%, while the music starts at once.
            StartCoroutine(ClosePanelAfter(0.5f));
            PlayMusic();
        }

    }
    void PlayMusic()
    {
        GameObject.FindGameObjectWithTag("Music").GetComponent<Audio>().PlayInLoop(menuMusic);
    }

}
