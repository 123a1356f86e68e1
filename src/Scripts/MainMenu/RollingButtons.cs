/*
 * Animates two buttons popping out of this object's position, upward or to the side, with an
 * optional background fade. RollUp, RollDown and ToggleRoll only set flags and the step size;
 * Update then eases buttons[0] toward one step and buttons[1] toward two steps each frame, and
 * clears the flag once buttons[1] is within 0.1 of its target. Rolling down vertically also
 * collapses an opened sub-menu on buttons[0]. At least two buttons are needed, and vertical
 * roll-down needs a RollingButtons on buttons[0].
 */
using UnityEngine;

public class RollingButtons : MonoBehaviour
{
    /// <summary>
    /// Separate SmoothDamp velocities for buttons[0] and buttons[1], kept between frames so each
    /// easing stays continuous.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;
    [SerializeField]
    private float smoothTime = 1f;
    [SerializeField]
    private bool onEnable;
    
    [SerializeField]
    private CanvasGroup background;
    [SerializeField]
    private GameObject[] buttons;
    
    /// <summary>
    /// The public methods set at most one of rollUp and rollDown; rollToSide picks the x axis over
    /// y.
    /// </summary>
    private bool rollUp, rollDown, rollToSide;
    /// <summary>
    /// Step between buttons: 130 sideways, 140 upward.
    /// </summary>
    private float diff;
    
    /// <summary>
    /// Fade velocity shared by the background fade-in and fade-out.
    /// </summary>
    private float fVelocity;

    [SerializeField]
    private bool debug;

    /// <summary>
    /// Set on the first frame of rolling up and cleared on the first frame of rolling down, not
    /// when the motion ends.
    /// </summary>
    private bool isOpened;

    private void OnEnable() {
        // With onEnable set, the menu rolls up vertically whenever this object is enabled.
        if (onEnable) {
            RollUp(false);
        }
    }

    private void Update() {
        if (debug) Debug.Log(this);
        if (rollUp){
            isOpened = true;
            // Buttons are reactivated on every frame of rolling up.
            foreach(var button in buttons){
                button.SetActive(true);
            }
            if (rollToSide) {
                // Sideways example: buttons[0] eases to x+130 and buttons[1] to x+260 over twice
                // the smooth time, so the second button trails.
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, new Vector3(transform.localPosition.x + diff, transform.localPosition.y, transform.localPosition.z), ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, new Vector3(transform.localPosition.x + diff * 2, transform.localPosition.y, transform.localPosition.z), ref velocity2, smoothTime * 2);
                // Finished once buttons[1] passes x+259.9; buttons[0] is no longer moved after
                // that.
                if (buttons[1].transform.localPosition.x > transform.localPosition.x + diff * 2 - 0.1f) rollUp = false;
            } 
            else {
                if (background != null) {
                    background.alpha = Mathf.SmoothDamp(background.alpha, 1, ref fVelocity, smoothTime / 2);
                }
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y + diff, transform.localPosition.z), ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, new Vector3(transform.localPosition.x, transform.localPosition.y + diff * 2, transform.localPosition.z), ref velocity2, smoothTime * 2);
                // Upward with diff 140: targets are y+140 and y+280, finished once buttons[1]
                // passes y+279.9.
                if (buttons[1].transform.localPosition.y > transform.localPosition.y + diff * 2 - 0.1f) rollUp = false;
            }

        } else if (rollDown) {
            isOpened = false;
            if (rollToSide) {
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, transform.localPosition, ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, transform.localPosition, ref velocity2, smoothTime * 2);
                if (buttons[1].transform.localPosition.x < transform.localPosition.x + 0.1f) {
                    rollDown = false;
                    foreach(var button in buttons){
                        button.SetActive(false);
                    }
                }
            } else {
                // Closes a side menu opened from buttons[0] before this one collapses.
                if (buttons[0].GetComponent<RollingButtons>().IsOpened())
                    buttons[0].GetComponent<RollingButtons>().RollDown(true);
                if (background != null) {
                    // Fades out over smoothTime*2, four times slower than the smoothTime/2
                    // fade-in.
                    background.alpha = Mathf.SmoothDamp(background.alpha, 0, ref fVelocity, smoothTime * 2);
                }
                buttons[0].transform.localPosition = Vector3.SmoothDamp(buttons[0].transform.localPosition, transform.localPosition, ref velocity, smoothTime);
                buttons[1].transform.localPosition = Vector3.SmoothDamp(buttons[1].transform.localPosition, transform.localPosition, ref velocity2, smoothTime * 2);
                // Once buttons[1] is back within 0.1, the background, its parent and all buttons
                // are hidden.
                if (buttons[1].transform.localPosition.y < transform.localPosition.y + 0.1f) {
                    rollDown = false;
                    if (background != null) {
                        background.gameObject.SetActive(false);
                        background.transform.parent.gameObject.SetActive(false);
                    }
                    foreach(var button in buttons){
                        button.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Snaps every button to this object's local position, the same spot only if they share its
    /// parent, and shows the background before the animation starts.
    /// </summary>
    public void RollUp(bool side){
        rollToSide = side;

        if (rollToSide)
            diff = 130;
        else
            diff = 140;

        foreach(var button in buttons){
            button.transform.localPosition = transform.localPosition;
        }
        if (background != null) background.gameObject.SetActive(true);
        rollUp = true;
        rollDown = false;
    }

    public void RollDown(bool side){
        rollToSide = side;

        if (rollToSide)
            diff = 130;
        else
            diff = 140;

        rollUp = false;
        rollDown = true;
    }

    public void ToggleRoll(bool side){
        // buttons[0] stays active while open and during either animation, so toggling mid-roll-up
        // reverses it.
        if (buttons[0].activeInHierarchy){
            RollDown(side);
        }
        else
            RollUp(side);
    }

    public bool IsOpened(){
        return isOpened;
    }

    public void ToMainMenu(){
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
    }

    public override string ToString()
    {
        // Logged every frame when debug is set.
        return $"rollUp: {rollUp}, rollDown: {rollDown}, diff: {diff}";
    }
}
