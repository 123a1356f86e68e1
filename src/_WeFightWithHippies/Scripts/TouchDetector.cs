/*
 * While a touch is down and the scroll view moves faster than 50 vertically, Update starts a
 * coroutine that turns on raycasting, after 0.02 s, for the first child's Image under each child
 * of this transform. Each call to Print restarts a coroutine that waits 0.2 s, cancels the latest
 * pending re-enable and turns those targets off. The shared enumerator handles let one path
 * restart or stop the other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TouchDetector : MonoBehaviour
{
    private Touch currentTouch;
    /// <summary>
    /// enumerator holds the latest turn-off coroutine so Print can restart its delay; enumerator2
    /// holds the latest turn-on coroutine so the turn-off path can cancel it.
    /// </summary>
    private IEnumerator enumerator, enumerator2;

    [SerializeField]
    private ScrollRect sr;

    private void Update()
    {
        if (Input.touchCount > 0)
        {
            // Example: velocity.y of 60 or -60 passes and 30 does not. A new coroutine starts on
            // every such frame, and enumerator2 keeps only the last one.
            if (sr.velocity.y > 50f || sr.velocity.y < -50f)
            {
                enumerator2 = SetBlockRayCastTrue();
                StartCoroutine(enumerator2);
            }
        }
    }

    public void Print(Vector2 value)
    {
        if (enumerator != null)
        {
            StopCoroutine(enumerator);
        }
        Debug.Log(sr.velocity);
        enumerator = SetBlockRayCastFalse();
        StartCoroutine(enumerator);
    }


    private IEnumerator SetBlockRayCastFalse()
    {
        yield return new WaitForSeconds(0.2f);
        if (enumerator2 != null)
        {
            StopCoroutine(enumerator2);
        }

        foreach (Transform child in transform)
        {
            // GetChild(0) throws for a child with no children of its own.
            var childMap = child.GetChild(0).GetComponent<Image>();
            if (childMap != null)
            {
                childMap.raycastTarget = false;
                Debug.Log("Changed raycast target to false");
            }
        }
    }

    private IEnumerator SetBlockRayCastTrue()
    {
        yield return new WaitForSeconds(0.02f);
        foreach (Transform child in transform)
        {
            var childMap = child.GetChild(0).GetComponent<Image>();
            if (childMap != null)
            {
                childMap.raycastTarget = true;
                Debug.Log("Changed raycast target to true");
            }
        }
    }
}
