/*
 * Shows the wheel marker only while the saved wheel is not unlocked.
 */
using UnityEngine;

public class WheelPoint : MonoBehaviour
{
    [SerializeField]
    private Animator point;


    void Start()
    {
        point.gameObject.SetActive(!GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetWheel().isUnlocked);
        // activeInHierarchy is also false under an inactive parent, so Idle plays only when the
        // marker is really shown.
        if (point.gameObject.activeInHierarchy)
        {
            point.Play("Idle");
        }
    }
}
