/*
 * Each time this object is enabled, writes the saved coin value back onto itself unchanged.
 */
using UnityEngine;

public class ReloadValues : MonoBehaviour
{
    private void OnEnable() {
        Debug.Log("A");
        var data = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        data.coins.Value = data.coins.Value;
    }
}
