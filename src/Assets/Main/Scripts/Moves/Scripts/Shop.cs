/*
 * On Awake, chooses which shop section is shown from the saved shop state: bonus items in the Shop
 * state and chests otherwise. It then fills the visible section. If SaveData already holds chests
 * or items, they are reloaded; otherwise chests are given positions in child order, or the bonus
 * panel generates new items and values.
 */
using UnityEngine;

public class Shop : MonoBehaviour
{
    [SerializeField] private GameObject bonusItems;
    [SerializeField] private GameObject chestItems;
    private void Awake()
    {
        if (GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetShopState() == (int)SaveData.ShopState.Shop)
        {
            bonusItems.SetActive(true);
            chestItems.SetActive(false);
        }
        else
        {
            chestItems.SetActive(true);
            bonusItems.SetActive(false);
        }

        // The section visibility set just above decides which branch fills its content.
        if (chestItems.activeInHierarchy)
        {
            if(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChests().Count > 0)
            {
                GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadChests();
            }
            else
            {
                int pos = 0;
                // Each child must carry a ShopChest, and it receives its index in hierarchy order,
                // starting at 0.
                foreach (Transform item in chestItems.transform)
                {
                    item.gameObject.GetComponent<ShopChest>().SetChest(pos);
                    pos++;
                }
            }
        }
        else if(bonusItems.activeInHierarchy)
        {
            if(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetItems().Count > 0)
            {
                GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadItems();
            }
            else
            {
                bonusItems.GetComponent<OpenningItemPanel>().SetItemsAndValues();
            }
        }
    }
}
