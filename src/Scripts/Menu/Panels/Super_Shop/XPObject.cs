/*
 * Moves an XP token toward the object tagged Level and credits its value when the flight time
 * ends. SetXP stores the target, value and time and sets canGo, after which Update eases the
 * position with SmoothDamp each frame. The coroutine waits that same time, adds the XP to SaveData
 * and destroys the token, whether or not it has arrived.
 */
using System.Collections;
using UnityEngine;

public class XPObject : MonoBehaviour
{
    [SerializeField]
    private int xpValue;
    private Vector3 velocity = Vector3.zero;

    [SerializeField]
    private float smoothTime;
    [SerializeField]
    private bool canGo;
    [SerializeField]
    private Vector3 endPos;

    private void Update()
    {
        if (canGo && endPos != Vector3.zero)
        {
            this.transform.position = Vector3.SmoothDamp(this.transform.position, endPos, ref velocity, smoothTime);
        }
    }

    public void SetXP(int value, float time)
    {
        endPos = GameObject.FindGameObjectWithTag("Level").transform.position;
        xpValue = value;
        smoothTime = time;
        canGo = true;
        StartCoroutine(AddAfter(time));
    }

    private IEnumerator AddAfter(float time)
    {
        yield return new WaitForSeconds(time);

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().AddXP(xpValue);

        Destroy(gameObject);
    }
}
