/*
 * Each frame, fades a Panel in or out by easing the background alpha toward 1 or 0 with SmoothDamp
 * and copying it to the panel.
 */
using UnityEngine;

public class InfoPanel : Panel
{
    // Update is called once per frame
    void Update() { 
        if (hasToOpen)
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 1f, ref fVelocity, smoothTime);
            panel.alpha = background.alpha;
            // SmoothDamp only approaches its target, so these thresholds end the fade.
            if (background.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if (hasToClose)
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 0f, ref fVelocity, smoothTime);
            panel.alpha = background.alpha;
            if (background.alpha < 0.01f)
            {
                hasToClose = false;
                // A finished close also deactivates the whole object.
                this.gameObject.SetActive(false);
            }
        }
    }
}
