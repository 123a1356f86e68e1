/*
 * Prices a shop chest from the player's current coins, shows whether it can be afforded, and sells
 * it. A sale takes the coins and opens the chest-opening panel. A chest is either priced fresh
 * with SetChest(int) or restored from a saved Chest with SetChest(Chest). Both read the coin
 * balance from the SaveData on the object tagged Data, and the int overload writes its result back
 * to it. After a purchase the chest is marked disabled, hidden four seconds later and saved that
 * way.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopChest : MonoBehaviour
{
    [System.Serializable]
    public struct Chest
    {
        public int value;
        public bool hasMoney;
        public bool isEnabled;
        public int pos;

        public override string ToString()
        {
            return $"value: {value}, isEnabled: {isEnabled}, index: {pos}";
        }
    }
    public Chest chest;

    [SerializeField] private Image glowImage;
    [SerializeField] private Sprts glowsSprites;

    [SerializeField] private Image chestImage;
    [SerializeField] private Sprts chestsSprites;

    [SerializeField] private TMP_Text priceText;
    [SerializeField] private Button buyButton;
    [SerializeField] private CanvasGroup cg;

    [System.Serializable]
    public struct Sprts
    {
        public Sprite on;
        public Sprite off;
    }

    [SerializeField] private GameObject openChestPanel;

    [SerializeField] private float[] percentage;
    [SerializeField] private int minimumChestPrice = 200;

    /// <summary>
    /// The price is a share of the current coins set by percentage[pos]; a small price is raised to
    /// a floor, and every price is rounded to a multiple of 5.
    /// </summary>
    public void SetChest(int pos)
    {
        chest.pos = pos;

        int coins = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value;
        coins = (int)(coins * percentage[pos]);

        if (coins < minimumChestPrice)
        {
            if(pos == 0)
            {
                coins = minimumChestPrice;
            }
            else
            {
                // For later slots the floor grows with the slot's share. With a minimum of 200,
                // percentage[0] = 0.1 and percentage[pos] = 0.5, the price is 200 + (200 - 20) *
                // 0.5 = 290.
                coins = (int)(minimumChestPrice + (minimumChestPrice - minimumChestPrice * percentage[0]) * percentage[pos]);
            }
        }

        if (coins % 5 != 0)
        {
            // For example, 293 becomes RoundToInt(58.6) * 5 = 295; a whole number divided by 5
            // never ends in .5, so no tie arises.
            coins = Mathf.RoundToInt(coins / 5f) * 5;
        }

        chest.value = coins;
        

        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= coins)
        {
            chest.hasMoney = true;
        }
        else
        {
            chest.hasMoney = false;
        }

        if (chest.hasMoney)
        {
            glowImage.sprite = glowsSprites.on;
            chestImage.sprite = chestsSprites.on;
            buyButton.interactable = true;
        }
        else
        {
            glowImage.sprite = glowsSprites.off;
            chestImage.sprite = chestsSprites.off;
            buyButton.interactable = false;
        }
        chest.isEnabled = true;
        priceText.text = coins.ToString();
        cg.alpha = 1;

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetChest(chest);
    }

    public void SetChest(Chest chest)
    {
        this.chest = chest;
        if (chest.isEnabled)
        {
            if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value >= chest.value)
            {
                chest.hasMoney = true;
            }
            else
            {
                chest.hasMoney = false;
            }

            if (chest.hasMoney)
            {
                glowImage.sprite = glowsSprites.on;
                chestImage.sprite = chestsSprites.on;
                buyButton.interactable = true;
            }
            else
            {
                glowImage.sprite = glowsSprites.off;
                chestImage.sprite = chestsSprites.off;
                buyButton.interactable = false;
            }
            priceText.text = chest.value.ToString();
            cg.alpha = 1;
        }
        else
        {
            cg.alpha = 0;
            buyButton.interactable = false;
        }
    }

    public void OpenChest()
    {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value -= chest.value;
        StartCoroutine(DisableAfter(4f));
        openChestPanel.SetActive(true);
        openChestPanel.GetComponent<OpenningChestPanel>().chestPrice = chest.value;
    }

    private IEnumerator DisableAfter(float time)
    {
        // The flag is cleared before the wait, but the chest stays visible until SetChest redraws
        // it four seconds later.
        chest.isEnabled = false;
        yield return new WaitForSeconds(time);

        // Passing the disabled chest hides it and turns off its button; the disabled state is then
        // stored before LoadChests runs.
        SetChest(chest);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetChest(chest);

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadChests();
    }
}
