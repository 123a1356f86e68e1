/*
 * Shifts this object right by the safe area's left inset divided by 200, so 100 pixels gives 0.5
 * units, in Start and OnValidate.
 */
using UnityEngine;

public class SafeArea : MonoBehaviour
{
    void Start()
    {
        UpdateSafeArea();
    }

    void UpdateSafeArea()
    {
        transform.position = new Vector3(transform.position.x + Screen.safeArea.x / 200, transform.position.y, transform.position.z);
    }

    void OnValidate()
    {
        UpdateSafeArea();
    }
}
