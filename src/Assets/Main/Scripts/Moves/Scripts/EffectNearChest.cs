/*
 * Animates a decorative object beside the chest by easing its position toward a point five units
 * from its start in the chosen direction, and its scale toward a randomly enlarged or shrunk
 * target. OnValidate works out that end point in the editor from the start position.
 * SetStartValues resets motion and rerolls the timing and scale target before each run, and Update
 * applies the two easings independently according to their flags.
 */
using UnityEngine;

public class EffectNearChest : MonoBehaviour
{
    [SerializeField] private Vector3 startPosition = Vector3.zero;
    [SerializeField] private Vector3 startScale = Vector3.one;

    [SerializeField] private bool hasToOpen;
    [SerializeField] private Vector3 endPosition = Vector3.zero;

    [SerializeField] private bool hasToScale;
    [SerializeField] private Vector3 endScale = Vector3.one;

    [SerializeField] private Direction direction;
    
    private Vector3 velocityPos = Vector3.zero;
    private Vector3 velocityScale = Vector3.zero;
    /// <summary>
    /// Keeps the inspector endScale from the first setup so later runs multiply that original
    /// rather than compounding; an original of (1,1,1) always becomes (3,3,3) or (0.5,0.5,0.5),
    /// never 9 or 0.25.
    /// </summary>
    private Vector3? firstEndScale;

    [SerializeField] private float smoothTimePos = 10f;
    [SerializeField] private float smoothTimeScale = 10f;

    [System.Serializable] public enum Direction { Right, Left, Up, Down }
    public void SetStartValues()
    {
        // Velocities carry SmoothDamp momentum between frames, so they are cleared here or a new
        // run would inherit the previous run's speed.
        velocityPos = Vector3.zero;
        velocityScale = Vector3.zero;
        
        if (hasToOpen)
        {
            // A zero start position means unset: the current position is captured rather than
            // moving the object to the origin.
            if(startPosition == Vector3.zero)
            {
                startPosition = transform.position;
            }
            else
            {
                transform.position = startPosition;
            }

            smoothTimePos = Random.Range(3f, 7f);
        }
        if(hasToScale)
        {
            endScale = (firstEndScale ??= endScale) * (Random.Range(0,2) == 0 ? 3f : 0.5f);
            transform.localScale = startScale;

            smoothTimeScale = Random.Range(8f, 10f);
        }
    }

    private void Update()
    {
        if (hasToOpen)
        {
            transform.position = Vector3.SmoothDamp(transform.position, endPosition, ref velocityPos, smoothTimePos);
        }

        if(hasToScale)
        {
            transform.localScale = Vector3.SmoothDamp(transform.localScale, endScale, ref velocityScale, smoothTimeScale);
        }
    }

    private void OnValidate()
    {
        // Runs when inspector values change, so endPosition is derived from startPosition; for
        // example, a start of (2,0,0) with Left gives (-3,0,0).
        if(startPosition == Vector3.zero)
        {
            startPosition = transform.position;
        }

        switch (direction)
        {
            case Direction.Right:
                endPosition = new Vector3(startPosition.x + 5, startPosition.y, startPosition.z);
                break;
            case Direction.Left:
                endPosition = new Vector3(startPosition.x - 5, startPosition.y, startPosition.z);
                break;
            case Direction.Up:
                endPosition = new Vector3(startPosition.x, startPosition.y + 5, startPosition.z);
                break;
            case Direction.Down:
                endPosition = new Vector3(startPosition.x, startPosition.y - 5, startPosition.z);
                break;
        }
    }
}
