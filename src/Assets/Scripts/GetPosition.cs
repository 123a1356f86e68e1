/*
 * Ticking getPos in the Inspector logs this object's world position once and clears the tick.
 */
using UnityEngine;

public class GetPosition : MonoBehaviour
{
    public bool getPos;

    private void OnValidate()
    {
        if (getPos)
        {
            getPos = false;
            Debug.Log(this.transform.position);
        }
    }
}
