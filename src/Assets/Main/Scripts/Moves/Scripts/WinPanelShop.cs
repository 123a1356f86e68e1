/*
 * Shows an item's sprite and its count as "x" plus the number, such as "x3", then passes the type
 * and count to AddPowerByType on the SaveData of the object tagged Data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WinPanelShop : MonoBehaviour
{
    [SerializeField] private Image itemImage;
    [SerializeField] private TMP_Text countText;

    public void SetItem(Sprite sprite, int type, int index)
    {
        itemImage.sprite = sprite;
        countText.text = "x" + index.ToString();
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().AddPowerByType(type, index);
    }
}
