/*
 * Plays a pop-in animation for a title: Show scales it up to 1.5, Update eases it back to 1.4, a
 * coroutine waits half a second, and then the CanvasGroup fades out. Three flags drive these
 * stages, and Update checks them in order each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleText : MonoBehaviour
{
    private Vector3 velocity = Vector3.zero;
    [SerializeField] private float smoothTimeOpen = 0.33f;
    [SerializeField] private float smoothTimeClose = 0.33f;

    private bool isShowing;

    [SerializeField] private CanvasGroup cg;
    private float fVelocity;

    private bool hasToOpen;
    private bool hasToOpenResize;
    private bool hasToClose;

    private void Update()
    {
        if(hasToOpen)
        {
            transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.one * 1.5f, ref velocity, smoothTimeOpen);
            // SmoothDamp only approaches its target, so a threshold just short of 1.5 is what ends
            // this stage.
            if(transform.localScale.x > 1.49f)
            {
                hasToOpen = false;
                hasToOpenResize = true;
            }
        }

        if(hasToOpenResize)
        {
            // The velocity left over from the growth stage carries into this shrink, because it
            // isn't reset between stages.
            transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.one * 1.4f, ref velocity, smoothTimeOpen/2);
            if (transform.localScale.x < 1.41f)
            {
                hasToOpenResize = false;

                // This runs once, because the flag is cleared on the line above.
                StartCoroutine(CloseAfter(0.5f));
            }
        }

        if(hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref fVelocity, smoothTimeClose);

            if(cg.alpha < 0.01f)
            {
                hasToClose = false;
                cg.alpha = 0;
                // Zero scale together with zero alpha leaves the title invisible until Show runs
                // again.
                transform.localScale = Vector3.zero;
                isShowing = false;
            }
        }
    }

    IEnumerator CloseAfter(float value)
    {
        yield return new WaitForSeconds(value);
        hasToClose = true;
    } 

    public void Show()
    {
        // A repeat call during playback restarts the pop from zero scale, not from the current
        // size.
        if(isShowing == true)
        {
            hasToOpenResize = false;
            hasToClose = false;
            transform.localScale = Vector3.zero;
        }

        // This cancels a pending CloseAfter, so an old timer can't start the fade on the new
        // showing.
        StopAllCoroutines();
        fVelocity = 0;
        velocity = Vector3.zero;
        cg.alpha = 1;
        isShowing = true;
        hasToOpen = true;
    }
}
