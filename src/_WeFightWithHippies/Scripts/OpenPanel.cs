/*
 * Activates the panel's object before calling Open, so Open runs on an active object.
 */
using UnityEngine;

public class OpenPanel : MonoBehaviour
{
    [SerializeField]
    private Panel panel;

    public void Open()
    {
        panel.gameObject.SetActive(true);
        panel.Open();
    }
}
