/*
 * Holds one grid cell's coordinates and flags, plus the six obstacle layers that can sit on it.
 * Several setters affect sibling components: playability toggles the BoxCollider2D, the spawner
 * flag toggles the SpriteMask, and marking the lowest tile shows an arrow. The Set...OnTile
 * methods place an obstacle through its SpecialTile, which swaps sprites by remaining state, plays
 * break-off pieces through PlayFallAnimation and restores playability when cleared. Clicks on
 * obstacle tiles are passed on to the GridController.
 */
using UnityEngine;

public class TileInfo : MonoBehaviour
{
    private int x;
    private int y;
    private bool isPlayable;
    private bool isSpawnPoint;
    private bool isUnderUnplayable;
    private bool isSpawnerUnder;
    private bool canTakeFromLeft;
    private bool canTakeFromRight;
    /// <summary>
    /// takeFrom is 0 for left, 1 for right and -1 for neither, as set by UpdateTakenFrom.
    /// </summary>
    private int takeFrom;
    private bool canBeFilled = true;
    private bool isTheLowestTile;

    public GridController GC;

    [SerializeField] private GameObject Arrow;
    [SerializeField] private GameObject FallPart1;
    [SerializeField] private GameObject FallPart2;

    /// <summary>
    /// Each obstacle is a SpecialTile struct held in a field. Calling its methods through the field
    /// changes that field's own data.
    /// </summary>
    public SpecialTile slime;
    public SpecialTile cage;
    public SpecialTile box;
    public SpecialTile stone;
    public SpecialTile pot;
    public SpecialTile cake;

    public int X
    {
        get { return x; }
        set { x = value; }
    }

    public int Y
    {
        get { return y; }
        set { y = value; }
    }

    public bool IsPlayable
    {
        get { return isPlayable; }
        set
        {
            isPlayable = value;
            // The collider is on only while the tile is unplayable, which is how clicks on
            // obstacle tiles can reach OnMouseDown.
            GetComponent<BoxCollider2D>().enabled = !isPlayable;
        }
    }

    public bool IsSpawnPoint
    {
        get { return isSpawnPoint; }
        set { isSpawnPoint = value; }
    }

    public bool IsUnderUnplayable
    {
        get { return isUnderUnplayable; }
        set { isUnderUnplayable = value; }
    }

    public bool IsSpawnerUnder
    {
        get { return isSpawnerUnder; }
        set
        {
            isSpawnerUnder = value;
            GetComponent<SpriteMask>().enabled = !isSpawnerUnder;
        }
    }

    public bool CanTakeFromLeft
    {
        get { return canTakeFromLeft; }
        set { canTakeFromLeft = value; }
    }

    public bool CanTakeFromRight
    {
        get { return canTakeFromRight; }
        set { canTakeFromRight = value; }
    }

    public int TakeFrom
    {
        get { return takeFrom; }
        set { takeFrom = value; }
    }

    public bool CanBeFilled
    {
        get { return canBeFilled; }
        set { canBeFilled = value; }
    }

    public bool IsTheLowestTile
    {
        get { return isTheLowestTile; }
        set
        {
            isTheLowestTile = value;
            // Setting this to false does not hide the arrow again.
            if (isTheLowestTile)
                Arrow.SetActive(true);
        }
    }

    private void Awake()
    {
        // SetPlayable and SetIsSpecial both reach the grid through GC, so it must be found here
        // before they run.
        GC = GameObject.FindGameObjectWithTag("GridController").GetComponent<GridController>();
    }

    public void SetTileInfo(int x, int y, bool isPlayable, bool isSpawnPoint = false)
    {
        this.x = x;
        this.y = y;
        // This goes through SetPlayable, so a playable tile also raises the grid's wasUpdatingCols
        // flag.
        SetPlayable(isPlayable);
        this.isSpawnPoint = isSpawnPoint;

        // An unplayable tile keeps its renderer but becomes fully transparent.
        if (!isPlayable)
            GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
    }

    public void UpdateTakenFrom()
    {
        // When both sides are open it alternates: with takeFrom at 1, successive calls give 0,
        // then 1, then 0. With one open side it stays on that side, and with none it gives -1.
        if (canTakeFromLeft && !canTakeFromRight)
            takeFrom = 0;
        else if (!canTakeFromLeft && canTakeFromRight)
            takeFrom = 1;
        else if (canTakeFromRight && canTakeFromLeft)
            takeFrom = takeFrom == 1 ? 0 : 1;
        else
            takeFrom = -1;
    }

    public void SetPlayable(bool value)
    {
        IsPlayable = value;

        if (value)
            GC.wasUpdatingCols = true;
    }

    public void SetSlimeOnTile(int state)
    {
        // A state of zero or less means no slime, and the tile is left untouched. Unlike the other
        // obstacles, slime keeps the tile playable.
        if (state <= 0)
            return;

        // SetIsSpecial runs first to show the layer. On a tile whose old state is still 0,
        // SetState then plays no fall animation.
        slime.SetIsSpecial(this, true);
        slime.SetState(this, state);
    }

    public void SetCageOnTile(int state)
    {
        if (state <= 0)
            return;

        cage.SetIsSpecial(this, true);
        cage.SetState(this, state);
        // This uses the property directly, so unlike SetPlayable it leaves the grid's
        // wasUpdatingCols flag alone.
        IsPlayable = false;
    }

    public void SetBoxOnTile(int state)
    {
        if (state <= 0)
            return;

        box.SetIsSpecial(this, true);
        box.SetState(this, state);
        IsPlayable = false;
    }

    public void SetStoneOnTile(int state)
    {
        if (state <= 0)
            return;

        stone.SetIsSpecial(this, true);
        stone.SetState(this, state);
        IsPlayable = false;
    }

    public void SetPotOnTile(int state)
    {
        if (state <= 0)
            return;

        pot.SetIsSpecial(this, true);
        pot.SetState(this, state);
        IsPlayable = false;
    }

    public void SetCakeOnTile(int state)
    {
        if (state <= 0)
            return;

        cake.SetIsSpecial(this, true);
        cake.SetState(this, state);
        IsPlayable = false;
    }

    public bool IsSpecialTile()
    {
        // Slime is not counted, so a tile with only slime does not pass clicks on.
        return cage.GetIsSpecial() || box.GetIsSpecial() || stone.GetIsSpecial() || pot.GetIsSpecial() || cake.GetIsSpecial();
    }

    private void OnMouseDown()
    {
        if (IsSpecialTile())
            GC.UseSpecialOnTileIfSelected(x, y);
    }

    public void PlayFallAnimation(Sprite[] sprites, bool end = false, AudioClip clip = null)
    {
        // Pot and cake show one rising piece using the first sprite. Other obstacles drop a random
        // sprite with one of Fall0 to Fall4, since the int Random.Range excludes 5. sprites must
        // not be empty.
        if (pot.GetIsSpecial() || cake.GetIsSpecial())
        {
            FallPart1.GetComponent<SpriteRenderer>().sprite = sprites[0];
            FallPart1.GetComponent<Animator>().Play("GoesUp");
        }
        else
        {
            FallPart1.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];
            FallPart1.GetComponent<Animator>().Play("Fall" + Random.Range(0, 5).ToString());

            // A second falling piece is added only when there is more than one sprite and this is
            // not the final break.
            if (sprites.Length > 1 && !end)
            {
                FallPart2.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];
                FallPart2.GetComponent<Animator>().Play("Fall" + Random.Range(0, 5).ToString());
            }
        }

        if (clip != null)
            PlaySoundEffect(clip);
    }

    public void PlaySoundEffect(AudioClip clip)
    {
        // The clip plays on the Sounds-tagged source, using that source's own volume as the
        // one-shot scale.
        AudioSource source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        source.PlayOneShot(clip, source.volume);
    }

    public override string ToString()
    {
        return string.Format("x: {0}, y: {1}, isPlayable: {2}, isSpawnPoint: {3}, isUnderUnplayable: {4}, isTheLowestTile: {5}, canBeFilled: {6}",
            x, y, isPlayable, isSpawnPoint, isUnderUnplayable, isTheLowestTile, canBeFilled);
    }

    [System.Serializable]
    public struct SpecialTile
    {
        public SpriteRenderer specialRenderer;
        public Sprite specialFull;
        public Sprite specialHalf;
        public Sprite specialeLast;
        public Sprite[] parts;
        public Sprite[] partsEnd;
        public AudioClip clip;

        [SerializeField] private int state;
        private bool isSpecial;

        public int GetState()
        {
            return state;
        }

        public void SetState(TileInfo ti, int value)
        {
            // This is read before the state is overwritten, so pieces fall only when an existing
            // obstacle loses state.
            bool hadState = state != 0;

            state = value;

            // Example: a box placed at 3 shows the full sprite. A hit down to 2 swaps to the half
            // sprite and drops parts. At 0 the end pieces fall (or parts, if partsEnd is empty)
            // and the layer is cleared. Values above 3 also show the full sprite.
            if (state >= 3)
            {
                specialRenderer.sprite = specialFull;
            }
            else if (state == 2)
            {
                specialRenderer.sprite = specialHalf;
                if (hadState)
                    ti.PlayFallAnimation(parts, false, clip);
            }
            else if (state == 1)
            {
                specialRenderer.sprite = specialeLast;
                if (hadState)
                    ti.PlayFallAnimation(parts, false, clip);
            }
            else
            {
                if (hadState)
                {
                    if (partsEnd.Length == 0)
                        ti.PlayFallAnimation(parts, false, clip);
                    else
                        ti.PlayFallAnimation(partsEnd, true, clip);
                }

                SetIsSpecial(ti, false);
            }
        }

        public bool GetIsSpecial()
        {
            return isSpecial;
        }

        public void SetIsSpecial(TileInfo ti, bool value)
        {
            isSpecial = value;

            if (isSpecial)
            {
                specialRenderer.gameObject.SetActive(true);

                // A newly shown obstacle sets this tile's IsUnderUnplayable from whether the tile
                // at X - 1 is unplayable.
                if (ti.GC.GetTile(ti.X - 1, ti.Y) != null)
                    ti.IsUnderUnplayable = !ti.GC.GetTile(ti.X - 1, ti.Y).IsPlayable;
            }
            else
            {
                specialRenderer.gameObject.SetActive(false);

                // Clearing resets IsUnderUnplayable on the tile at X + 1. It then makes this tile
                // playable through SetPlayable, which also flags the grid.
                if (ti.GC.GetTile(ti.X + 1, ti.Y) != null)
                    ti.GC.GetTile(ti.X + 1, ti.Y).IsUnderUnplayable = false;

                if (ti != null)
                    ti.SetPlayable(true);
            }
        }
    }
}
