/*
 * Moves a vase between two local positions with SmoothDamp and drives its Animator through open
 * and close clips. Enabling it slides it up to the top position, where it opens. CloseVase can
 * instead send it down to the bottom position, where it deactivates itself. FixedUpdate advances
 * the slide and, once the current clip has finished, switches to the matching idle clip and
 * updates state.
 */
using UnityEngine;

public class Vase : MonoBehaviour
{
    private Vector2 bottomTarget = new Vector2(0,-1800);
    private Vector2 topTarget = new Vector2(0, -760);

    public Transform vaseBottomTarget;

    [SerializeField] private Animator animator;

    private bool moveToTarget;
    private Vector3 currentTarget = Vector3.zero;
    private float time = 0.1f;
    private Vector3 velocity = Vector3.zero;

    public enum State {OPEN, CLOSED};
    public State state = State.CLOSED;

    [SerializeField] private bool debugPosition;

    private bool open;
    private bool close;

    private void OnEnable()
    {
        // z is kept from the current position, so only x and y move. Velocity is reset so that a
        // previous slide does not carry over.
        currentTarget = new Vector3(topTarget.x, topTarget.y, transform.localPosition.z);
        velocity = Vector3.zero;
        moveToTarget = true;
    }

    private void FixedUpdate()
    {
        // normalizedTime above 1 means the current clip has played through once. Only then do
        // pending open or close requests switch the state and the idle clip.
        if(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
        {
            if (state == State.CLOSED && open)
            {
                state = State.OPEN;
                animator.Play("IdleOpen");
                open = false;
            }
            else if (state == State.OPEN && close)
            {
                state = State.CLOSED;
                animator.Play("Idle");
                close = false;
            }
        }


        if (moveToTarget)
        {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, currentTarget, ref velocity, time);

            // The vase counts as arrived when both x and y are within 0.01 of the target.
            if (transform.localPosition.x > currentTarget.x - 0.01f && transform.localPosition.x < currentTarget.x + 0.01f &&
                transform.localPosition.y > currentTarget.y - 0.01f && transform.localPosition.y < currentTarget.y + 0.01f)
            {
                // currentTarget is always built from either topTarget or bottomTarget, so exact
                // equality tells which one was reached.
                if (topTarget.y == currentTarget.y)
                {
                    OpenVase();
                    animator.Play("Open");
                    moveToTarget = false;
                }
                else
                {
                    moveToTarget = false;
                    gameObject.SetActive(false);
                }
            }
        }

        if(debugPosition)
        {
            debugPosition = false;
            Debug.Log(transform.localPosition);
        }
    }

    public void OpenVase()
    {
        animator.Play("Open");
        open = true;
    }

    public void Shuffle()
    {
        animator.Play("Shuffle");
    }

    public void CloseVase(bool setUnActiveAfterClose = false)
    {
        animator.Play("Close");
        close = true;

        // Without the flag, the vase closes in place and stays active.
        if(setUnActiveAfterClose)
        {
            currentTarget = new Vector3(bottomTarget.x, bottomTarget.y, transform.localPosition.z);
            moveToTarget = true;
        }
    }
}
