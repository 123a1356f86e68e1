/*
 * Plays a chest-opening sequence and picks the prize. On enable it restores the closed sprites,
 * hides the panel and restarts every fog and question-mark effect. Update then fades the panel in,
 * waits a second, fades in a flash, swaps to the opened sprites with a sound and a shrinking chest
 * while the flash fades out, and once the chest is back to normal size briefly waits and opens the
 * win panel with a random prize. Each stage is started by a flag that Update or a coroutine sets
 * only after the previous stage ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenningChestPanel : MonoBehaviour
{
    [SerializeField] private Image bg;
    [SerializeField] private Image chest;

    [SerializeField] private CanvasGroup cg;
    [SerializeField] private CanvasGroup effect;

    private Vector3 velocity = Vector3.zero;
    [SerializeField] private float smoothTime = 1f;
    [SerializeField] private float smoothTimeChest = 1f;
    [SerializeField] private float smoothTimeEffect = 1f;

    private float fVelocity;
    private float fVelocityEffect;

    private bool hasToOpen;
    private bool hasToScale;
    private bool hasToOpenEffect;
    private bool hasToCloseEffect;

    [SerializeField] private AudioClip openClip;
    [SerializeField] private AudioClip pulseClip;

    private float time = 1.5f;


    [SerializeField] private EffectNearChest[] fogsAndQMarks;

    [SerializeField] private Sprite bgOpened;
    [SerializeField] private Sprite chestOpened;
    private Sprite bgClosed;
    private Sprite chestClosed;

    [SerializeField] private GameObject winPanel;

    [SerializeField] private Prize prizeItem;
    [System.Serializable]
    public struct Item
    {
        public int defaultValue;
        public Sprite sprite;
    }

    [System.Serializable]
    public struct Prize
    {
        public Item[] itemsToWin;
        public int type;
        public int index;
    }
    private bool stop;

    public int chestPrice;

    private void OnEnable()
    {
        // The closed sprites are read from the Images only on the first enable, because later
        // stages overwrite the Images with the opened sprites; later enables restore them from
        // these fields.
        if (chestClosed == null)
        {
            bgClosed = bg.sprite;
            chestClosed = chest.sprite;
        }
        bg.sprite = bgClosed;
        chest.sprite = chestClosed;
        cg.alpha = 0;
        foreach (var item in fogsAndQMarks)
        {
            item.gameObject.SetActive(true);
            item.SetStartValues();
        }
        hasToOpen = true;
    }

    private void Update()
    {
        if(hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref fVelocity, smoothTime);
            if(cg.alpha > 0.99f)
            {
                // The flag is cleared before starting the coroutine so the delay is started only
                // once.
                hasToOpen = false;
                StartCoroutine(OpenEffectAfter(1f));
            }
        }

        if(hasToScale)
        {
            chest.transform.localScale = Vector3.SmoothDamp(chest.transform.localScale, Vector3.one, ref velocity, smoothTimeChest);
            // The chest starts at scale 1.5 and shrinks toward 1; once it is below 1.01 it is
            // snapped to exactly 1 and the win panel is scheduled.
            if(chest.transform.localScale.x < 1.01f)
            {
                hasToScale = false;
                chest.transform.localScale = Vector3.one;
                StartCoroutine(OpenWinPanelAfter(0.2f));
            }
        }

        if(hasToOpenEffect)
        {
            effect.alpha = Mathf.SmoothDamp(effect.alpha, 1, ref fVelocityEffect, smoothTimeEffect);
            if(effect.alpha > 0.99f)
            {
                hasToOpenEffect = false;
                chest.sprite = chestOpened;
                bg.sprite = bgOpened;
                foreach (var item in fogsAndQMarks)
                {
                    item.gameObject.SetActive(false);
                }
                // Enlarged here so that the scaling stage, enabled just below, shrinks it back to
                // normal size.
                chest.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                hasToCloseEffect = true;
                hasToScale = true;
                AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                audio.PlayOneShot(openClip, audio.volume);
            }
        }
        else if (hasToCloseEffect)
        {
            effect.alpha = Mathf.SmoothDamp(effect.alpha, 0, ref fVelocityEffect, smoothTimeEffect);
            if(effect.alpha < 0.01f)
            {
                effect.alpha = 0;
                hasToCloseEffect = false;
            }
        }
    }

    public IEnumerator OpenWinPanelAfter(float time)
    {
        yield return new WaitForSeconds(time);
        
        int avgValue = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetAvgCoinsValueForCurrnetMaxLevel();

        List<int> indexes = new List<int>();
        // Type index 5 is placed on the exclusion list, so it is never chosen as the prize type.
        indexes.Add(5);

        int[] results = CalculateTypeAndIndex(avgValue, indexes);
        
        prizeItem.type = results[0];
        // Index is how many units of the rolled value fit in the chest price; with a price of 100
        // and a value of 15, 100/15 = 6.67 rounds to 7.
        prizeItem.index = Mathf.RoundToInt(chestPrice / (float)results[1]);

        winPanel.SetActive(true);
        winPanel.GetComponent<WinPanelShop>().SetItem(prizeItem.itemsToWin[prizeItem.type].sprite, prizeItem.type, prizeItem.index);
    }

    private int[] CalculateTypeAndIndex (int mainValue, List<int> indexes)
    {
        int value = 0;

        int rand = 0;

        rand = Random.Range(0, prizeItem.itemsToWin.Length);

        // An excluded type is rerolled by calling this method again with the same arguments.
        if (indexes.Contains(rand))
        {
            return CalculateTypeAndIndex(mainValue, indexes);
        }

        // Scales the item's default value by the average coin value over 30; for example, a
        // default of 10 and an average of 40 gives 13.33, rounded to 13.
        value = Mathf.RoundToInt(prizeItem.itemsToWin[rand].defaultValue * mainValue / 30f);

        if (value % 5 != 0 || value == 0)
        {
            // Integer division rounds down to a multiple of 5 with a floor of 5: 13 becomes 10, 3
            // becomes 5 and 0 becomes 5.
            value = Mathf.Max(5, Mathf.RoundToInt((value / 5) * 5));

        }

        // A value above the chest price is discarded and a new type is rolled.
        if (value > chestPrice)
        {
            return CalculateTypeAndIndex(mainValue, indexes);
        }

        return new int[2] { rand, value };
    }

    public IEnumerator OpenEffectAfter(float time)
    {
        yield return new WaitForSeconds(time);

        // Setting stop ends PlayPulseSound at its next check.
        stop = true;
        hasToOpenEffect = true;

    }
    private IEnumerator PlayPulseSound()
    {
        // The time field persists, so each pulse waits 0.75 times the previous delay: 1.125, then
        // about 0.84, then about 0.63 seconds.
        time *= 0.75f;
        yield return new WaitForSeconds(time);
        if (stop)
        {
            yield break;
        }

        AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        audio.PlayOneShot(pulseClip, audio.volume);
        
        yield return PlayPulseSound();
    }

    /// <summary>
    /// Prize is a struct, so callers get a copy; itemsToWin is an array, so the copy still refers
    /// to the same array.
    /// </summary>
    public Prize GetPrizes()
    {
        return prizeItem;
    }
}
