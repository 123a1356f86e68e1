/*
 * Animates the powers panel open and closed. OpenPanel and ClosePanel reset the alpha velocities,
 * toggle objects, play a transition clip and set a direction flag. Update then eases the panel
 * between startPos and endPos each frame, fades the level panel opposite to the background, and
 * copies the background alpha to the exit, info and powers groups. Closing also deselects every
 * PowerObject under selectedPowersParent, and each flag clears itself once the background alpha
 * crosses its threshold.
 */
using UnityEngine;

public class PowerPanel : MonoBehaviour
{
    [SerializeField]
    private Transform selectedPowersParent;
    [SerializeField]
    private Transform panel;
    [SerializeField]
    private CanvasGroup levelPanel, bg, exitButton, infoButton, powers;
    [SerializeField]
    private AudioClip[] transitionClips;
    /// <summary>
    /// SmoothDamp state for the level panel and background alpha. Both are reset to zero on each
    /// open or close, so a reversed fade starts without leftover speed.
    /// </summary>
    private float velocityLevelPanel, velocityPanel;

    [SerializeField]
    private float smoothTime = 0.33f;

    /// <summary>
    /// One position velocity serves both directions; unlike the alpha velocities, it is not reset
    /// when the direction changes.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 startPos = Vector3.zero;
    /// <summary>
    /// Local position the panel slides to when open; startPos is the closed position.
    /// </summary>
    private Vector3 endPos = new Vector3(0f, 400f, 0f);

    private bool open, close;

    [SerializeField]
    private bool dbgPos;

    private void Update()
    {
        if (open)
        {
            // This check comes before the damping steps, so the frame that ends the opening still
            // applies one last step to every value.
            if (bg.alpha > 0.99f)
            {
                levelPanel.alpha = 0f;
                open = false;
            }
            panel.localPosition = Vector3.SmoothDamp(panel.localPosition, endPos, ref velocity, smoothTime);
            levelPanel.alpha = Mathf.SmoothDamp(levelPanel.alpha, 0f, ref velocityLevelPanel, smoothTime);
            bg.alpha = Mathf.SmoothDamp(bg.alpha, 1f, ref velocityPanel, smoothTime);
            exitButton.alpha = bg.alpha;
            infoButton.alpha = bg.alpha;
            powers.alpha = bg.alpha;
        }
        if (close)
        {
            // Below 0.01 the faded objects are deactivated. The position and level panel take this
            // frame's step but are not damped afterwards, so they may stop short of startPos and
            // 1.
            if (bg.alpha < 0.01f)
            {
                close = false;
                bg.gameObject.SetActive(false);
                exitButton.gameObject.SetActive(false);
                infoButton.gameObject.SetActive(false);
                powers.gameObject.SetActive(false);
            }
            panel.localPosition = Vector3.SmoothDamp(panel.localPosition, startPos, ref velocity, smoothTime);
            levelPanel.alpha = Mathf.SmoothDamp(levelPanel.alpha, 1f, ref velocityLevelPanel, smoothTime);
            bg.alpha = Mathf.SmoothDamp(bg.alpha, 0f, ref velocityPanel, smoothTime);
            exitButton.alpha = bg.alpha;
            infoButton.alpha = bg.alpha;
            powers.alpha = bg.alpha;
        }
        // Inspector toggle: tick it to log the panel's local position once.
        if (dbgPos)
        {
            dbgPos = false;
            Debug.Log(panel.localPosition);
        }
    }

    public void OpenPanel()
    {
        velocityLevelPanel = 0f;
        velocityPanel = 0f;
        // The faded objects must be active before fading in; closing deactivates them only when
        // its fade ends.
        bg.gameObject.SetActive(true);
        exitButton.gameObject.SetActive(true);
        infoButton.gameObject.SetActive(true);
        powers.gameObject.SetActive(true);
        AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Index 1 is the opening clip and index 0 the closing one, so transitionClips needs at
        // least two entries.
        sounds.PlayOneShot(transitionClips[1], sounds.volume);
        open = true;
        // Clearing close lets an opening interrupt a closing fade halfway.
        close = false;
    }

    public void ClosePanel()
    {
        // Every child needs a PowerObject; GetComponent returns null otherwise and this line
        // throws.
        foreach (Transform element in selectedPowersParent)
        {
            element.gameObject.GetComponent<PowerObject>().Selected = false;
        }
        AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        sounds.PlayOneShot(transitionClips[0], sounds.volume);
        velocityLevelPanel = 0f;
        velocityPanel = 0f;
        close = true;
        open = false;
    }
}
