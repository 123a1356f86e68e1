/*
 * Prices one boost offer in the shop, shows it and sells it for coins. SetItem(pos, type,
 * defaultValue, sprite) scales the base price by the SaveData average coin value, picks the title
 * key for the boost type and stores the offer in SaveData. SetItem(Item) redraws an offer that was
 * stored. BuyItem plays a burst of coin sounds, takes the price and opens the win panel for the
 * item; two seconds later it hides the offer and saves it as disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopItem : MonoBehaviour
{
    [System.Serializable]
    public struct Item
    {
        public int type;
        public int value;
        public bool hasMoney;
        public bool isEnabled;
        public int pos;
        public Sprite sprite;
        public string id;

        public override string ToString()
        {
            return $"value: {value}, isEnabled: {isEnabled}, index: {pos}, type: {type}";
        }
    }
    public Item item;

    [SerializeField] private Image itemImage;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text itemText;
    [SerializeField] private Button buyButton;
    [SerializeField] private CanvasGroup cg;


    [SerializeField] private GameObject winPanel;


    [SerializeField] private AudioClip[] coinsClip;

    public void SetItem(int pos, int type, int defaultValue, Sprite sprite)
    {
        item.type = type;
        item.pos = pos;
        item.sprite = sprite;

        itemImage.sprite = sprite;

        int avgValue = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetAvgCoinsValueForCurrnetMaxLevel();

        // The base price is scaled so that an average of 30 leaves it unchanged. defaultValue 7
        // with an average of 40 gives 9.33, which rounds to 9 and is then snapped to 10 below.
        int value = Mathf.RoundToInt(defaultValue * avgValue / 30f);

        if (value % 5 != 0)
        {
            // Snaps to the nearest multiple of 5: 9 gives RoundToInt(1.8) * 5 = 10.
            value = Mathf.RoundToInt(value / 5f) * 5;
        }
        
        item.value = value;
        
        // Types 0 to 6 each pick a localization key, and type 5 gets a placeholder. Any other type
        // keeps whatever id the item already had.
        switch (type)
        {
            case 0:
                item.id = "BoostBombTitleKey";
                break;
            case 1:
                item.id = "BoostHammerTitleKey";
                break;
            case 2:
                item.id = "BoostSawTitleKey";
                break;
            case 3:
                item.id = "BoostSlingTitleKey";
                break;
            case 4:
                item.id = "BoostSpectrumTitleKey";
                break;
            case 5:
                item.id = "-";
                break;
            case 6:
                item.id = "BoostWandTitleKey";
                break;
        }

        // The key is passed to GetLocation.SetText on the title text, with two empty extra
        // arguments.
        itemText.gameObject.GetComponent<GetLocation>().SetText(item.id, "", "");

        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= value)
        {
            item.hasMoney = true;
        }
        else
        {
            item.hasMoney = false;
        }

        if (item.hasMoney)
        {
            buyButton.interactable = true;
        }
        else
        {
            buyButton.interactable = false;
        }
        item.isEnabled = true;
        priceText.text = value.ToString();
        cg.alpha = 1;

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetItem(item);
    }

    public void SetItem(Item item)
    {
        this.item = item;
        if (item.isEnabled)
        {
            if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= item.value)
            {
                item.hasMoney = true;
            }
            else
            {
                item.hasMoney = false;
            }

            if (item.hasMoney)
            {
                buyButton.interactable = true;
            }
            else
            {
                buyButton.interactable = false;
            }
            priceText.text = item.value.ToString();

            itemText.gameObject.GetComponent<GetLocation>().SetText(item.id, "", "");

            itemImage.sprite = item.sprite;

            cg.alpha = 1;
        }
        else
        {
            cg.alpha = 0;
            buyButton.interactable = false;
        }
    }


    public void BuyItem()
    {
        // The sound coroutine runs alongside the purchase, so the coins are deducted and the panel
        // opens without waiting for it.
        StartCoroutine(PlayAudio());

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value -= item.value;
        StartCoroutine(DisableAfter(2f));

        winPanel.SetActive(true);

        // The win panel gets the item's sprite and type, with 1 as its third argument.
        winPanel.GetComponent<WinPanelShop>().SetItem(item.sprite, item.type, 1);
    }

    private IEnumerator DisableAfter(float time)
    {
        // The item is marked disabled at once, but the offer stays visible until SetItem redraws
        // it after the wait.
        item.isEnabled = false;
        yield return new WaitForSeconds(time);

        SetItem(item);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetItem(item);

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadItems();
    }

    private IEnumerator PlayAudio()
    {
        AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Plays five coin clips 0.075 seconds apart, each chosen at random.
        for(int i = 0; i < 5; i++)
        {
            audio.PlayOneShot(coinsClip[Random.Range(0, coinsClip.Length)], audio.volume);
            yield return new WaitForSeconds(0.075f);
        }
    }

}
