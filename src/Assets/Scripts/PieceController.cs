/*
 * Moves a grid piece by one of three smoothed motions (one local target, one world target, or a
 * three-leg local path), can shake it near the end or destroy it on arrival, and snaps an idle
 * piece back to its grid slot. Mouse events pass drag start and end cells to the grid controller
 * and raise its swap flag on release. DestroyPiece wears down a slime or cage layer on the piece's
 * tile, updates jewel goals and the grid's bookkeeping, and for line and area specials asks the
 * grid controller to clear more pieces. ChangeSpecialType turns a piece into a special one with
 * its sprite and sound.
 */
using System.Collections;
using UnityEngine;

public class PieceController : MonoBehaviour
{
    #region Public_Variables

    /// <summary>
    /// Grid coordinates that are passed to the grid controller for world position, tile lookup and
    /// removal.
    /// </summary>
    public int CurrentX
    {
        get => x;
        set => x = value;
    }

    public int CurrentY
    {
        get => y;
        set => y = value;
    }

    /// <summary>
    /// True while the current move is set to destroy the piece when it arrives.
    /// </summary>
    public bool MustEnd
    {
        get => destroyAfterMove;
    }

    /// <summary>
    /// Covers the single-target local move and the three-leg move, but not the world-space move,
    /// which IsMovingP reports.
    /// </summary>
    public bool IsMoving
    {
        get => isMoving || isMovingM;
    }

    public bool IsMovingP
    {
        get => isMovingP;
    }
    
    public Type type;
    public SpecialType specType;
    /// <summary>
    /// Set to true whenever ChangeSpecialType makes the piece special.
    /// </summary>
    public bool dontDestroy;

    [SerializeField] private int x;
    [SerializeField] private int y;

    #endregion
    
    [SerializeField] private bool isMoving = false;
    [SerializeField] private bool isMovingP = false;
    [SerializeField] private bool isMovingM = false;
    
    private bool destroyAfterMove = false;
    
    private float time;

    private Vector3 endPos = Vector3.zero;
    private Vector3 velocity = Vector3.zero;
    
    /// <summary>
    /// Waypoints and per-leg smoothing times for the three-leg move; currentIndex counts reached
    /// waypoints from 0 to 3.
    /// </summary>
    private Vector3[] endPositions;
    private float[] times;
    private int currentIndex = 0;

    private GridController GC;

    [SerializeField] private Animator animator;
    [SerializeField] private SpecialSprites sprites;

    [SerializeField] private AudioClip destroyClip;
    [SerializeField] private AudioClip[] createBombClips;

    [SerializeField] private bool debug;

    [SerializeField] private bool debuging = false;
    
    /// <summary>
    /// One-shot flag: it is cleared as soon as the Shake animation starts, so a move shakes at most
    /// once.
    /// </summary>
    private bool shake = false;
    
    void Update()
    {
        if (isMoving)
        {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, endPos, ref velocity, time);

            if (!destroyAfterMove)
            {
                if (shake)
                {
                    // The shake fires early, once the piece is within 2 units on both axes, and
                    // never for a piece whose type is NONE, such as a colour bomb.
                    if (type != Type.NONE && transform.localPosition.x > endPos.x - 2f &&
                        transform.localPosition.x < endPos.x + 2f &&
                        transform.localPosition.y > endPos.y - 2f && transform.localPosition.y < endPos.y + 2f)
                    {
                        animator.Play("Shake");
                        shake = false;
                    }
                }
                
                if (transform.localPosition.x > endPos.x - 0.01f &&
                    transform.localPosition.x < endPos.x + 0.01f &&
                    transform.localPosition.y > endPos.y - 0.01f && transform.localPosition.y < endPos.y + 0.01f)
                {
                    isMoving = false;
                }
            }
            else
            {
                // A destroying move ends at a looser 0.05 tolerance instead of 0.01, so the piece
                // is removed a little before it settles.
                if (transform.localPosition.x > endPos.x - 0.05f &&
                    transform.localPosition.x < endPos.x + 0.05f &&
                    transform.localPosition.y > endPos.y - 0.05f && transform.localPosition.y < endPos.y + 0.05f)
                {
                    // Both flags are cleared before DestroyPiece, so a piece that survives it,
                    // such as a dropper or a caged piece, is left idle.
                    isMoving = false;
                    destroyAfterMove = false;
                    DestroyPiece(1);
                }
            }
        }
        else if (isMovingP)
        {
            // Works on transform.position, in world space, unlike the other two motions, which use
            // localPosition.
            transform.position = Vector3.SmoothDamp(transform.position, endPos, ref velocity, time);

            if (!destroyAfterMove)
            {
                if (transform.position.x > endPos.x - 0.01f &&
                    transform.position.x < endPos.x + 0.01f &&
                    transform.position.y > endPos.y - 0.01f && transform.position.y < endPos.y + 0.01f)
                {
                    isMovingP = false;
                }
            }
            else
            {
                if (transform.position.x > endPos.x - 0.05f &&
                    transform.position.x < endPos.x + 0.05f &&
                    transform.position.y > endPos.y - 0.05f && transform.position.y < endPos.y + 0.05f)
                {
                    isMovingP = false;
                    destroyAfterMove = false;
                    DestroyPiece(1);
                }
            }
        }
        else if (isMovingM)
        {
            if (currentIndex < 3)
            {
                if (shake)
                {
                    // Shakes only on the approach to the last waypoint (index 2), within 2 units
                    // on both axes.
                    if (type != Type.NONE && currentIndex == endPositions.Length - 1 &&
                        transform.localPosition.x > endPositions[currentIndex].x - 2f &&
                        transform.localPosition.x < endPositions[currentIndex].x + 2f &&
                        transform.localPosition.y > endPositions[currentIndex].y - 2f &&
                        transform.localPosition.y < endPositions[currentIndex].y + 2f)
                    {
                        animator.Play("Shake");
                        shake = false;
                    }
                }
                
                if (transform.localPosition.x > endPositions[currentIndex].x - 0.01f &&
                    transform.localPosition.x < endPositions[currentIndex].x + 0.01f &&
                    transform.localPosition.y > endPositions[currentIndex].y - 0.01f &&
                    transform.localPosition.y < endPositions[currentIndex].y + 0.01f)
                {
                    // Each reached waypoint zeroes the velocity so the next leg starts from rest
                    // and does not carry momentum from the previous one.
                    currentIndex++;
                    velocity = Vector3.zero;
                }

                // The index is checked again because the increment above may have finished the
                // third leg in this frame.
                if (currentIndex < 3)
                {
                    transform.localPosition = Vector3.SmoothDamp(transform.localPosition, endPositions[currentIndex],
                        ref velocity, times[currentIndex]);
                }
                else
                {
                    isMovingM = false;
                    // Destruction waits until all three waypoints have been reached.
                    if (destroyAfterMove)
                    {
                        destroyAfterMove = false;
                        DestroyPiece(1);
                    }
                }
            }
        }

        // Looked up again each frame until found, because the snap-back check below needs it.
        if (GC == null)
        {
            GetGridController();
        }

        // When no motion is active and the grid is not shuffling, a piece more than 0.015 off its
        // slot on either axis starts a move back to it; for example, a piece 0.02 right of its
        // slot moves back. This reuses the smoothing time of the last move.
        if (!isMoving && !isMovingM && !isMovingP && !GC.shuffling)
        {
            if (transform.localPosition.x > GC.GetWorldPosition(x, y).x + 0.015f ||
                transform.localPosition.x < GC.GetWorldPosition(x, y).x - 0.015f ||
                transform.localPosition.y > GC.GetWorldPosition(x, y).y + 0.015f ||
                transform.localPosition.y < GC.GetWorldPosition(x, y).y - 0.015f)
            {
                 endPos = GC.GetWorldPosition(x, y);
                 isMoving = true;
            }
        }

        // Inspector toggle that logs the piece once and then resets itself.
        if (debug)
        {
            debug = false;
            Debug.Log(this);
        }
    }

    /// <summary>
    /// Ignored while a three-leg move is running; otherwise it replaces any current single-target
    /// move and keeps the current velocity.
    /// </summary>
    public void Move(Vector3 localPosition, float time, bool destroyAfterMove = false, bool shakeAfterMove = false)
    {
        if (isMovingM)
        {
            return;
        }

        if (debuging)
        {
            Debug.Log("Move");
            Debug.Log(transform.localPosition.x + "(" + localPosition.x + "), " + transform.localPosition.y + "(" + localPosition.y + ")");
        }
        
        isMoving = true;
        endPos = localPosition;
        this.time = time;
        this.destroyAfterMove = destroyAfterMove;
        shake = shakeAfterMove;
    }

    /// <summary>
    /// Only the first three positions are copied, so both arrays need at least three entries; the
    /// times array is kept by reference. While isMoving is true, Update runs that motion first and
    /// this path waits.
    /// </summary>
    public void MoveToMoreDestinations(Vector3[] localPositions, float[] times, bool destroyAfterMove = false
        , bool shakeAfterMove = false)
    {
        if (debuging)
        {
            Debug.Log("MoveToMore...");
            Debug.Log(transform.localPosition.x + "(" + localPositions[0].x + ", " + localPositions[1].x + ", " 
                    + localPositions[2].x + "), " + transform.localPosition.y + "(" + localPositions[0].y + ", " 
                    + localPositions[1].y + ", " + localPositions[2].y + ")");
        }
        
        isMovingM = true;
        endPositions = new Vector3[3];
        endPositions[0] = localPositions[0];
        endPositions[1] = localPositions[1];
        endPositions[2] = localPositions[2];
        this.times = times;
        this.destroyAfterMove = destroyAfterMove;
        shake = shakeAfterMove;

        currentIndex = 0;   
    }

    /// <summary>
    /// Not blocked by other motions, but Update serves isMoving and then isMovingP first. It never
    /// sets the shake flag.
    /// </summary>
    public void MoveWithPosition(Vector3 position, float time, bool destroyAfterMove = false)
    {
        if (debuging)
        {
            Debug.Log("MoveWPos...");
            Debug.Log(transform.position.x + "(" + position.x + "), " + transform.position.y + "(" + position.y + ")");
        }
        
        isMovingP = true;
        endPos = position;
        this.time = time;
        this.destroyAfterMove = destroyAfterMove;
    }

    /// <summary>
    /// False stops a pending hint and returns to Idle. True starts the hint, which plays ShowJewel
    /// after 7.5 seconds. Stopping by name works because the coroutine is started by name.
    /// </summary>
    public void ShowPiece(bool value)
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        if (!value)
        {
            StopCoroutine(nameof(StartShowing));
            animator.Play("Idle");
        }
        else
        {
            StartCoroutine(nameof(StartShowing));
        }
    }

    private IEnumerator StartShowing()
    {
        yield return new WaitForSeconds(7.5f);
        
        animator.Play("ShowJewel");
    }
    
    /// <summary>
    /// Each piece the pointer enters becomes the current drag end.
    /// </summary>
    private void OnMouseEnter()
    {
        GetGridController();
        GC.SetEndPositionDrag(x, y);
    }

    /// <summary>
    /// Records the drag start and plays Show on the first child of the tile under this piece.
    /// </summary>
    private void OnMouseDown()
    {
        GetGridController();
        GC.SetBeginPositionDrag(x, y);
        
        var tile = GC.GetTile(x, y);
        var backShadow = tile.transform.GetChild(0);
        var animator = backShadow.gameObject.GetComponent<Animator>();
        animator.Play("Show");
    }

    /// <summary>
    /// Only raises the grid controller's swapPieces flag; no swap is done here.
    /// </summary>
    private void OnMouseUp()
    {
        GetGridController();
        
        GC.swapPieces = true;
    }
    
    // --------------------------------DESTROY PIECE-------------------------------------

    public void DestroyThisPiece()
    {
    }

    /// <summary>
    /// Droppers ignore this call and are removed only through DestroyDropper.
    /// </summary>
    public void DestroyPiece(int size = 1, bool destroySpecial = true, bool destroywithEffect = true, bool playAudio = true)
    {
        if (specType == SpecialType.DROPPER)
        {
            return;
        }
        
        AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();

        var behindSpecial = false;
        
        // Only one layer is worn down per call, and slime takes priority over cage. A caged piece
        // survives as behindSpecial, yet its colour still counts toward the jewel goal.
        if (destroySpecial)
        {
            GetGridController();
            if (GC.GetLevelGrid().tiles[x, y].slime.GetIsSpecial())
            {
                GC.GetLevelGrid().tiles[x, y].slime.SetState(GC.GetLevelGrid().tiles[x, y], 
                    GC.GetLevelGrid().tiles[x, y].slime.GetState() - 1);
            }
            else if (GC.GetLevelGrid().tiles[x, y].cage.GetIsSpecial())
            {
                behindSpecial = true;
                GC.GetLevelGrid().tiles[x, y].cage.SetState(GC.GetLevelGrid().tiles[x, y], 
                    GC.GetLevelGrid().tiles[x, y].cage.GetState() - 1);
            }
            
            GC.SubtractJewelGoal((int)type);
        }

        GetGridController();
            
        // Only a piece that is really removed is unregistered and counted, using its Type value as
        // the index.
        if (!behindSpecial)
        {
            GC.RemovePieceInfoToArray(y, this);
            GC.collectedJewels[(int) type]++;
        }

        // A size of zero or less removes a piece that is not caged with the plain effect, even
        // when it is special, and skips all special clearing and sound.
        if (size <= 0)
        {
            if (!behindSpecial)
            {
                if (destroywithEffect)
                {
                    var tile = GC.GetTile(x, y);
                    var animator = tile.transform.GetChild(1).gameObject.GetComponent<Animator>();
                    animator.Play("Destroy");
                }
                Destroy(gameObject);
            }
            
            return;
        }
        
        // Tile child 1 holds the plain and big destroy animations, and child 2 holds the line
        // animations. The special cases remove the piece even when it is caged.
        switch (specType)
        {
            case SpecialType.NONE:
                if (!behindSpecial)
                {
                    if (destroywithEffect)
                    {
                        var tile = GC.GetTile(x, y);
                        var animator = tile.transform.GetChild(1).gameObject.GetComponent<Animator>();
                        animator.Play("Destroy");
                    }
                    
                    Destroy(gameObject);
                }
                break;
            case SpecialType.BOMB:
                if (destroywithEffect)
                {
                    var tile = GC.GetTile(x, y);
                    var animator = tile.transform.GetChild(1).gameObject.GetComponent<Animator>();
                    animator.Play("DestroyBig");
                }
                
                if (playAudio)
                {
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);
                }
                // Size is passed on to the grid controller with this piece's coordinates.
                GC.DestroyPiecesInArea(x, y, size);

                GC.ShowWowAnimation();
                
                Destroy(gameObject);
                break;
            case SpecialType.LINEH:
                if (destroywithEffect)
                {
                    var tile = GC.GetTile(x, y);
                    var animator = tile.transform.GetChild(2).gameObject.GetComponent<Animator>();
                    animator.Play("DestroyH");
                }
                
                if (playAudio)
                {
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);
                }
                GC.DestroyPiecesInRow(x, size);
                
                GC.ShowWowAnimation();
                
                Destroy(gameObject);
                break;
            case SpecialType.LINEV:
                if (destroywithEffect)
                {
                    var tile = GC.GetTile(x, y);
                    var animator = tile.transform.GetChild(2).gameObject.GetComponent<Animator>();
                    animator.Play("DestroyV");
                }

                if (playAudio)
                {
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);
                }
                GC.DestroyPiecesInCol(y, size);
                
                GC.ShowWowAnimation();
                
                Destroy(gameObject);
                break;
            // Here a colour bomb only plays sound and the wow effect, with no clearing of other
            // pieces.
            case SpecialType.COLORBOMB:
                if (playAudio)
                {
                    audioSource.PlayOneShot(destroyClip, audioSource.volume);
                }
                
                GC.ShowWowAnimation();
                
                Destroy(gameObject);
                break;
        }
    }

    /// <summary>
    /// Removes a dropper without effects, goal changes or counting in collectedJewels.
    /// </summary>
    public void DestroyDropper()
    {
        GetGridController();
        GC.RemovePieceInfoToArray(y, this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Pieces must sit two levels below the GridController object for this lookup to succeed.
    /// </summary>
    void GetGridController()
    {
        if (GC == null)
        {
            GC = transform.parent.parent.GetComponent<GridController>();
        }
    }

    /// <summary>
    /// num maps 0 to NONE (sprite kept), 1 to LINEV, 2 to LINEH, 3 to BOMB and 4 to COLORBOMB.
    /// Other values change nothing here, but the tile-layer and goal step still runs.
    /// createBombClips needs at least three entries.
    /// </summary>
    public void ChangeSpecialType(int num, bool destroySpecial = true, bool playAudio = true)
    {
        AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // Captured first because case 4 resets type to NONE, so the goal is still reduced by the
        // piece's original colour.
        Type colour = type;

        switch (num)
        {
            case 0:
                specType = SpecialType.NONE;
                break;
            case 1:
                dontDestroy = true;
                if (playAudio)
                {
                    audioSource.PlayOneShot(createBombClips[0], audioSource.volume);
                }

                specType = SpecialType.LINEV;
                GetComponent<SpriteRenderer>().sprite = sprites.bombV;
                break;
            case 2:
                dontDestroy = true;
                if (playAudio)
                {
                    audioSource.PlayOneShot(createBombClips[0], audioSource.volume);
                }
                specType = SpecialType.LINEH;
                GetComponent<SpriteRenderer>().sprite = sprites.bombH;
                break;
            case 3:
                dontDestroy = true;
                if (playAudio)
                {
                    audioSource.PlayOneShot(createBombClips[1], audioSource.volume);
                }
                specType = SpecialType.BOMB;
                GetComponent<SpriteRenderer>().sprite = sprites.bomb;
                break;
            case 4:
                dontDestroy = true;
                if (playAudio)
                {
                    audioSource.PlayOneShot(createBombClips[2], audioSource.volume);
                }
                specType = SpecialType.COLORBOMB;
                GetComponent<SpriteRenderer>().sprite = sprites.colorBomb;
                type = Type.NONE;
                break;
            default:
                break;
        }
        
        if (destroySpecial)
        {
            GetGridController();
            if (GC.GetLevelGrid().tiles[x, y].slime.GetIsSpecial())
            {
                GC.GetLevelGrid().tiles[x, y].slime.SetState(GC.GetLevelGrid().tiles[x, y], 
                    GC.GetLevelGrid().tiles[x, y].slime.GetState() - 1);
            }
            else if (GC.GetLevelGrid().tiles[x, y].cage.GetIsSpecial())
            {
                GC.GetLevelGrid().tiles[x, y].cage.SetState(GC.GetLevelGrid().tiles[x, y], 
                    GC.GetLevelGrid().tiles[x, y].cage.GetState() - 1);
            }
            
            GC.SubtractJewelGoal((int)colour);
        }
    }

    /// <summary>
    /// True for every special type, including DROPPER.
    /// </summary>
    public bool IsSpecialPiece()
    {
        if (specType == SpecialType.NONE)
        {
            return false;
        }

        return true;
    }
    
    // HANDLING ENUM
    public enum Type
    {
        /// <summary>
        /// Cast to int as the index into collectedJewels and for SubtractJewelGoal. NONE is 0 and
        /// is given to colour bombs, and NumberOfTypes (8) equals the number of members before it.
        /// </summary>
        NONE,
        GREEN,
        BLUE,
        PURPLE,
        ORANGE,
        RED,
        WHITE,
        YELLOW,
        NumberOfTypes
    }
    
    public enum SpecialType
    {
        /// <summary>
        /// NumberOfTypes (6) equals the number of members before it.
        /// </summary>
        NONE,
        LINEH,
        LINEV,
        BOMB,
        COLORBOMB,
        DROPPER,
        NumberOfTypes
    }

    /// <summary>
    /// Sprites that ChangeSpecialType swaps onto the piece's SpriteRenderer.
    /// </summary>
    [System.Serializable]
    public struct SpecialSprites
    {
        public Sprite colorBomb;
        public Sprite bombV;
        public Sprite bombH;
        public Sprite bomb;
    }

    /// <summary>
    /// Used by the debug toggle in Update.
    /// </summary>
    public override string ToString()
    {
        return $"x: {x}, y: {y}, type: {type}, isMoving: {isMoving}";
    }
}
