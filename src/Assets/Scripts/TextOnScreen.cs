/*
 * Animates a floating on-screen text. On enable it picks animator variant 0 or 1, because the
 * integer Random.Range excludes 2. After 0.75 s it starts easing up 100 units. After 1 s it
 * removes the Animator and fades the CanvasGroup, then destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextOnScreen : MonoBehaviour
{
    [SerializeField] private float smoothTimeAlpha = .33f;
    [SerializeField] private float smoothTimePos = .33f;
    private float fVelocity = 0f;
    private Vector3 velocity = Vector3.zero;
    private Vector3 endPos;

    private bool hasToClose = false;
    private bool hasToMove = false;

    [SerializeField] private CanvasGroup cg;
    [SerializeField] private Animator anim;
    
    private void OnEnable()
    {
        anim.SetInteger("number", Random.Range(0, 2));
        StartCoroutine(CloseAfter(1f));
        StartCoroutine(MoveAfter(0.75f));

        // Coroutines run only until their first yield, so endPos is taken from the position at
        // enable time.
        endPos = new Vector3(transform.position.x, transform.position.y + 100, transform.position.z);
    }

    private void Update()
    {
        if (hasToMove)
        {
            transform.position = Vector3.SmoothDamp(transform.position, endPos, ref velocity, smoothTimePos);
        }
        
        if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref fVelocity, smoothTimeAlpha);

            // SmoothDamp approaches zero only asymptotically, so the threshold is what lets the
            // destroy happen.
            if (cg.alpha < 0.01f)
            {
                Destroy(gameObject);
            }
        }
    }

    IEnumerator CloseAfter(float value)
    {
        yield return new WaitForSeconds(value);
        hasToClose = true;
        Destroy(anim);
    }
    
    IEnumerator MoveAfter(float value)
    {
        yield return new WaitForSeconds(value);
        hasToMove = true;
    }
}
