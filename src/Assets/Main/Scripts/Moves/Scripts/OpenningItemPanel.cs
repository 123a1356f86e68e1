/*
 * Fills the shop item slots with distinct random prizes from the chest panel's prize list, and
 * opens the win panel for a chosen prize type. SetItemsAndValues has to run before OpenWinPanel,
 * because it is what loads prizeItem from the chest panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpenningItemPanel : MonoBehaviour
{
    [SerializeField] private GameObject winPanel;
    [SerializeField] private OpenningChestPanel.Prize prizeItem;
    [SerializeField] private OpenningChestPanel ochp;
    private List<int> types = new List<int>();
    [SerializeField] private ShopItem[] sis;

    public void SetItemsAndValues()
    {
        prizeItem = ochp.GetPrizes();
        // Index 5 is marked as used up front, so no slot is given it.
        types.Add(5);
        int pos = 0;
        foreach (var item in sis)
        {
            int rnd = 0;
            do
            {
                rnd = Random.Range(0, prizeItem.itemsToWin.Length);
            } while (types.Contains(rnd));
            types.Add(rnd);
            item.SetItem(pos, rnd, prizeItem.itemsToWin[rnd].defaultValue, prizeItem.itemsToWin[rnd].sprite);
            pos++;
        }
    }
    public void OpenWinPanel(int type)
    {
        prizeItem.type = type;
        prizeItem.index = 1;

        winPanel.SetActive(true);

        winPanel.GetComponent<WinPanelShop>().SetItem(prizeItem.itemsToWin[prizeItem.type].sprite, prizeItem.type, prizeItem.index);
    }
}
