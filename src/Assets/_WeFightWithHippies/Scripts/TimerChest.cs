/*
 * Registers as the chest button when isButton is set, then shows the chest's remaining seconds
 * (end minus current Unix time) or hides itself while the chest is locked.
 */
using UnityEngine;

public class TimerChest : Timer
{
    private void Awake()
    {
        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        if (isButton)
        {
            sd.SetChestButton(gameObject);
        }
        if (sd.GetChest().isUnlocked)
        {
            PrintTime((int)(sd.GetChest().endUnixTime - sd.GetChest().currentUnixTime));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

}
