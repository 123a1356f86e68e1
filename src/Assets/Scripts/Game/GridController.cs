/*
 * Runs a match-three board in Unity. It loads the current level's data, builds a grid of tile
 * objects and one list of pieces per column, then drives swaps, special-piece combos, boosters,
 * refills, reshuffles and the win and lose screens. Grid coordinates are (row, column), with row 0
 * at the top; GetWorldPosition turns them into local positions, and GetPieceOnPosition finds a
 * piece by searching its column list for a matching CurrentX. Update polls flags such as load,
 * spawn, swapPieces, wasUpdatingCols and shuffle, which other methods and input handlers raise, so
 * most work starts on a later frame. Refilling runs in coroutines: UpdateCol and
 * UpdateColUnderPlayable drop and spawn pieces, while WaitUntil checks on GetNumberOfMovingPieces
 * and GetNumberOfEmptyTiles gate later steps and, as a side effect, start more refills.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using System.Text;
using UnityEngine;
using Spine;
using Spine.Unity;

using Random = UnityEngine.Random;

public class GridController : MonoBehaviour
{
    [Header("Parents Transforms")]
    [SerializeField]
    private Transform BackgroundTilesParent;
    [SerializeField]
    private Transform piecesParent; 

    [Header("Prefabs")]
    [SerializeField]
    private GameObject BackGroundTilePrefab;
    [SerializeField]
    private GameObject[] piecesPrefabs;
    [SerializeField]
    private GameObject dropper;

    [Header("Tile Settings")]
    [SerializeField]
    private float tileSize = 128;
    [SerializeField]
    private float gap;

    [Header("Other Settings")]
    [SerializeField]
    private float fillTime = 0.05f;
    [SerializeField]
    private float swapTime = 0.03f;
    [SerializeField]
    private bool printLevelData;

    [Header("Others")]
    [SerializeField]
    private TMP_Text movesText;

    /// <summary>
    /// Returns this same object, so it is reachable only through a reference that is already held;
    /// no static access is involved.
    /// </summary>
    public GridController Instance => this;
    public GameObject[] PiecesPrefabs => piecesPrefabs;
    public Transform PiecesParent => piecesParent;
    public float TileSize => tileSize;
    public float Gap => gap;
    
    /// <summary>
    /// Filled in Update's load step from the object tagged "Data". Its rows, cols and per-cell
    /// layer arrays bound nearly every loop in this class.
    /// </summary>
    [SerializeField]
    private LevelDataJson.Level levelData;
    /// <summary>
    /// One list per column, indexed by column number; a piece's row is known only from its
    /// CurrentX. A piece whose coordinates change must be removed from its old column list and
    /// added to the new one, or GetPieceOnPosition will find it in the wrong place.
    /// </summary>
    [SerializeField]
    private PiecesCol[] piecesGrid;
    /// <summary>
    /// Holds the TileInfo of every cell as [row, column]; it is built once in SpawnBackGroundTiles.
    /// </summary>
    private LevelGrid levelGrid;
    /// <summary>
    /// One counter per piece type; SetCollectedJewelsToMission reports each slot as a
    /// collect-mission target when a result screen appears.
    /// </summary>
    public int[] collectedJewels = new int[(int)PieceController.Type.NumberOfTypes];

    public struct LevelGrid
    {
        public TileInfo[,] tiles;
    }
    [Serializable]
    public struct PiecesCol
    {
        public List<PieceController> piecesInCol;
    }

    /// <summary>
    /// Keeps the on-screen label in step with the counter. Writes should go through this property
    /// rather than the field, or the label goes stale.
    /// </summary>
    public int Moves
    {
        get { return moves; }
        set {
            moves = value;
            movesText.text = moves.ToString();
        }
    }

    // Grid ------ SET
    [Header("Grid")]
    public bool swapPieces = false;
    /// <summary>
    /// Set when a swap produced a normal match; FindOutIfThereIsAnyMatch clears it once the board
    /// has settled.
    /// </summary>
    public bool wasMatched = false;
    /// <summary>
    /// Dirty flag for the board. Column refills, RemovePieceInfoToArray, SetCanBeFilledTile and the
    /// swap booster set it; Update clears it and then reruns the dropper check, match searches,
    /// goal counts, fillability and the win/lose check.
    /// </summary>
    public bool wasUpdatingCols = false;
    [SerializeField]
    private int gridSize = 7;
    [SerializeField]
    private int startOnX = -1;
    [SerializeField]
    private Goals goals;
    [SerializeField]
    private Vase vase;
    [SerializeField]
    private Drag drag;
    [SerializeField]
    private GameObject textOnScreenPrefab;
    [SerializeField]
    private Transform textOnScreenTopParent;
    [SerializeField]
    private Transform textOnScreenBottomParent;

    /// <summary>
    /// True until the first board has been built. While it is true, FindOutIfThereIsAnyMatch does
    /// not start a vase shuffle after finding no move.
    /// </summary>
    private bool firstRound = true;

    // Grid ------ GET
    [SerializeField]
    private int moves;
    /// <summary>
    /// Number of SetMovingPiecesAfter timers still running. It is added to the per-piece counts, so
    /// the short waits after swaps and merges still read as motion.
    /// </summary>
    private int movingPieces;
    // Grid ------ END

    private MatchController MC;

    /// <summary>
    /// Columns with a UpdateColUnderPlayable run in progress. A second call for the same column
    /// exits at once, and SetScreenAfter waits until this list is empty.
    /// </summary>
    [SerializeField]
    private List<int> colsInUpdate = new List<int>();
    /// <summary>
    /// Columns with a UpdateCol run in progress. UpdateColUnderPlayable waits until this list is
    /// empty before it feeds gaps from the side.
    /// </summary>
    [SerializeField]
    private List<int> colsInUpdateCol = new List<int>();

    /// <summary>
    /// Number of droppers still queued. While it is above zero, spawn methods create the dropper
    /// prefab instead of a coloured piece and decrement it; CountDroppersOnBoard sets it.
    /// </summary>
    [SerializeField]
    private int hasToSpawnDropper = 0;

    /// <summary>
    /// One-shot flags for the first two combo texts; MakeDrag resets them, together with combos, at
    /// each new swap.
    /// </summary>
    private bool greatPrinted = false;
    private bool perfectPrinted = false;
    private int combos = 0;
    /// <summary>
    /// Remembers the multiple of 9 already announced, so the third text is not repeated every frame
    /// while combos stays on that value.
    /// </summary>
    private int lastCombo = 0;

    /// <summary>
    /// The piece currently highlighted as a hint. It is kept so the old highlight can be turned off
    /// when a new hint appears or a move starts.
    /// </summary>
    private PieceController showingJewel;

    /// <summary>
    /// True while SpawnPiecesOnStart runs; UpdateColUnderPlayable waits for it to be false.
    /// </summary>
    private bool spawning = false;
    private bool needToWait = false;

    /// <summary>
    /// Starts true, so FindOutIfThereIsAnyMatch waits until the first ShufflePiecesWoVase finishes.
    /// Booster taps in SetBeginPositionDrag are ignored while it is true.
    /// </summary>
    public bool shuffling = true;

    /// <summary>
    /// Number of rows in the bounding box of cells that carry level data; CenterGrid sets it.
    /// </summary>
    private int gridSizeX;

    /// <summary>
    /// Set by booster type 4. The next isDragCorrect call fails once and clears it, so the tap that
    /// placed the special is not also taken as a swap.
    /// </summary>
    private bool dontDrag = false;

    /// <summary>
    /// Counts ShufflePiecesWoVase attempts, recursive ones included. On the fourth attempt the
    /// board is cleared and respawned, and the count starts again from 0.
    /// </summary>
    private int shufflingTimes = 0;

    /// <summary>
    /// Set by GetGoals when a goal's Type is {0, 1}. Random colour picks then widen their range, so
    /// prefab index 0 comes up more often (traced in SetTileStartPiece).
    /// </summary>
    private bool greenGoal = false;

    [Header("Screens")]
    [SerializeField]
    private GameObject loseScreen;
    [SerializeField]
    private GameObject winScreen;
    [SerializeField]
    private GameObject moreMovesScreen;
    [SerializeField]
    private GameObject tutorial;
    /// <summary>
    /// Ensures AreGoalsCompleted starts at most one result screen, and makes isDragCorrect refuse
    /// swaps; AddMoves clears it.
    /// </summary>
    private bool finalScreenWasSet = false;
    /// <summary>
    /// The extra-moves offer in SetScreenAfter appears only while this is false; AddMoves sets it.
    /// </summary>
    private bool movesAdded = false;

    [Header("Animations")]
    [SerializeField]
    private SkeletonAnimation vampireAnimation;
    [SerializeField]
    private AnimationReferenceAsset[] vampireAnimationIdle;
    [SerializeField]
    private AnimationReferenceAsset[] vampireAnimationWow;
    [SerializeField]
    private AnimationReferenceAsset vampireAnimationSad;
    /// <summary>
    /// Guards ShowWowAnimation so a wow clip is not restarted before it completes;
    /// OnSpineAnimationComplete clears it.
    /// </summary>
    private bool showedWow = false;

    [Header("Powers")]
    [SerializeField]
    private Transform powers;
    /// <summary>
    /// The booster chosen by the player, or null. Type 6 acts as a free swap through MakeDrag.
    /// Types 0 to 4 act on the tapped cell in SetBeginPositionDrag, and any non-null type other
    /// than 6 blocks normal swaps.
    /// </summary>
    public PowerInGame selectedPower = null;

    [Header("Audio")]
    [SerializeField]
    private AudioClip inGameMusic;
    [SerializeField]
    private AudioClip gameStartSound;
    [SerializeField]
    private AudioClip[] words;
    [SerializeField]
    private AudioClip[] finalPanelClips;
    [SerializeField]
    private AudioClip[] swapClips;
    [SerializeField]
    private AudioClip shuffleClip;

    [Header("DevTools")]
    [SerializeField]
    private bool spawn;
    [SerializeField]
    private bool load;
    [SerializeField]
    private bool shuffle;

    /// <summary>
    /// The FindOutIfThereIsAnyMatch run in progress. While it is non-null, Update refuses swaps;
    /// each board refresh stops it and starts a new one.
    /// </summary>
    private IEnumerator matchFinder;
    private IEnumerator pieceToShow;
    /// <summary>
    /// Latest UpdateCol enumerators. GetNumberOfMovingPieces sets both back to null once the board
    /// is idle.
    /// </summary>
    private IEnumerator updateCol;
    private IEnumerator updateCol2;


    /// <summary>
    /// Needs objects tagged "Music" and "Sounds" with the components fetched here; the looping
    /// track, the start sound and the opening character clip begin before the level is loaded.
    /// </summary>
    private void Awake()
    {
        GameObject.FindGameObjectWithTag("Music").GetComponent<Audio>().PlayInLoop(inGameMusic);
        AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        aS.PlayOneShot(gameStartSound, aS.volume);
        ShowSuprisedAnim();
    }
    private void Start()
    {
        MC = GetComponent<MatchController>();
        // Level loading is pushed to the first Update, so the load step never runs before MC has
        // been fetched here.
        load = true;
    }
    private void Update()
    {
        // Rebuilds the board: existing tile and piece objects are destroyed and new tiles, with
        // their pieces, are spawned from levelData.
        if (spawn)
        {
            spawn = false;

            foreach (Transform i in BackgroundTilesParent)
            {
                Destroy(i.gameObject);
            }

            foreach (Transform i in piecesParent)
            {
                Destroy(i.gameObject);
            }
            SpawnBackGroundTiles();
        }

        if (load)
        {
            load = false;
            // The order matters here. CenterGrid needs levelData, and GetGoals must run before any
            // colour is rolled because it sets greenGoal. spawn is set after its own check has
            // already passed this frame, so the tiles are built on the next frame.
            levelData = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevel();
            CenterGrid();
            Moves = GetMoves();
            GetGoals();
            GetPowers();
            spawn = true;
        }

        // Logs each tile and the piece found at the same (row, column), then the grid's vertical
        // offset.
        if (printLevelData) // DEVTOOOL
        {
            printLevelData = false;
            for (int x = 0; x < levelData.rows; x++)
            {
                for (int y = 0; y < levelData.cols; y++)
                {
                    Debug.Log("Tile: " + levelGrid.tiles[x, y] + "Piece: " + GetPieceOnPosition(x, y));
                }
            }
            Debug.Log(transform.localPosition.y);
        }

        // Swaps run only when nothing moves, no refresh is pending and no match search is in
        // progress. GetNumberOfMovingPieces has side effects of its own (see its comments).
        if (swapPieces && GetNumberOfMovingPieces() < 1 && !wasUpdatingCols && matchFinder == null)
        {
            swapPieces = false;
            if (isDragCorrect(drag)) StartCoroutine(MakeDrag(drag));
        }
        else
        {
            swapPieces = false;
        }

        // Refresh pass after any board change. It starts new coroutines: a match check once the
        // board settles, a new FindOutIfThereIsAnyMatch replacing the old one, and a goal check.
        // It also recounts blockers and droppers and recomputes fillability.
        if (wasUpdatingCols)
        {
            LookForDropper();
            wasUpdatingCols = false;
            StartCoroutine(FindOutMatchesAfterUpdating());
            if (matchFinder != null) StopCoroutine(matchFinder);
            // false makes the "no more moves" text appear if no possible move is found.
            matchFinder = FindOutIfThereIsAnyMatch(false);
            StartCoroutine(matchFinder);
            CountSlimeOnBoard();
            CountCakeOnBoard();
            CountStoneOnBoard();
            CountDroppersOnBoard();
            CanBeTileFilled(levelGrid.tiles);
            StartCoroutine(AreGoalsCompleted());
        }

        // combos grows by one per resolved match or blast. Above 3 the first text shows once,
        // above 6 the second shows once, and then the third shows at 9, 18, 27 and so on, each
        // value once.
        if (combos > 3)
        {
            AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            if (!greatPrinted)
            {
                greatPrinted = true;
                GameObject text = Instantiate(textOnScreenPrefab,new Vector3(0,0,0),Quaternion.identity, textOnScreenBottomParent);
                text.transform.SetParent(textOnScreenBottomParent);
                text.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("GreatKey");
                aS.PlayOneShot(words[0], aS.volume);
            }

            if (combos > 6)
            {
                if (!perfectPrinted)
                {
                    perfectPrinted = true;
                    GameObject text = Instantiate(textOnScreenPrefab, new Vector3(0, 0, 0), Quaternion.identity, textOnScreenBottomParent);
                    text.transform.SetParent(textOnScreenBottomParent);
                    text.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("PerfectKey");
                    aS.PlayOneShot(words[1], aS.volume);
                }

                // lastCombo stops the same multiple from firing on every frame; a combos value of
                // 9 announces once, and the next announcement waits for 18.
                if (combos % 9 == 0  && lastCombo != combos)
                {
                    lastCombo = combos;
                    GameObject text = Instantiate(textOnScreenPrefab, new Vector3(0, 0, 0), Quaternion.identity, textOnScreenBottomParent);
                    text.transform.SetParent(textOnScreenBottomParent);
                    text.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("ExcellentKey");
                    aS.PlayOneShot(words[2], aS.volume);
                }
            }
        }

        if (shuffle)
        {
            shuffle = false;
            StartCoroutine(ShufflePieces());
        }
    }

    // GENERATE
    private void SpawnBackGroundTiles()
    {
        // One empty piece list per column must exist before any piece is registered through
        // SetPieceInfoToArray.
        piecesGrid = new PiecesCol[levelData.cols];

        for (int i = 0; i < piecesGrid.Length; i++)
        {
            piecesGrid[i].piecesInCol = new List<PieceController>();
        }

        // Level 0 builds a square gridSize array with every cell playable, but the loops still
        // take their bounds from levelData, so its rows and cols must fit inside gridSize.
        if (levelData.levelNumber == 0)
        {
            levelGrid.tiles = new TileInfo[gridSize, gridSize];

            // The loop names are swapped here: x walks columns and y walks rows, while tiles are
            // still stored as [row, column]; the object name reads tile_row_col.
            for (int x = 0; x < levelData.cols; x++)
            {
                bool spawnpointSet = false;
                for (int y = 0; y < levelData.rows; y++)
                {
                    GameObject spawnedTile = Instantiate(BackGroundTilePrefab, Vector3.zero, Quaternion.identity, BackgroundTilesParent);
                    spawnedTile.name = "tile_" + y + "_" + x;
                    spawnedTile.transform.SetParent(BackgroundTilesParent);
                    spawnedTile.transform.localPosition = GetWorldPosition(y, x);
                    levelGrid.tiles[y, x] = spawnedTile.GetComponent<TileInfo>();

                    // Only column gridSize - 1 gets the second SetTileInfo flag. The first cell
                    // visited in each column, row 0, gets IsTheLowestTile.
                    if (x != gridSize - 1)
                    {
                        levelGrid.tiles[y, x].SetTileInfo(y, x, true, false);
                    }
                    else
                    {
                        levelGrid.tiles[y, x].SetTileInfo(y, x, true, true);
                    }

                    if (!spawnpointSet)
                    {
                        spawnpointSet = true;
                        levelGrid.tiles[y, x].IsTheLowestTile = true;
                    }
                }
            }
        }
        else
        {
            // Other levels read playableTiles per cell. 0 builds an unplayable tile, 2 sets the
            // second SetTileInfo flag, any other non-zero value builds a plain playable tile, and
            // 3 also sets IsTheLowestTile.
            levelGrid.tiles = new TileInfo[levelData.rows, levelData.cols];
            for (int x = 0; x < levelData.cols; x++)
            {
                bool spawnpointSet = false;
                for (int y = 0; y < levelData.rows; y++)
                {
                    GameObject spawnedTile = Instantiate(BackGroundTilePrefab, Vector3.zero, Quaternion.identity, BackgroundTilesParent);
                    spawnedTile.name = "tile_" + y + "_" + x;
                    spawnedTile.transform.SetParent(BackgroundTilesParent);
                    spawnedTile.transform.localPosition = GetWorldPosition(y, x);
                    levelGrid.tiles[y, x] = spawnedTile.GetComponent<TileInfo>();

                    if(levelData.playableTiles[y,x] != 0)
                    {
                        
                        if(levelData.playableTiles[y, x] == 2)
                        {
                            levelGrid.tiles[y, x].SetTileInfo(y, x, true, true);
                        }
                        else
                        {
                            levelGrid.tiles[y, x].SetTileInfo(y, x, true, false);
                        }

                        if(levelData.playableTiles[y,x] == 3)
                        {
                            spawnpointSet = true;
                            levelGrid.tiles[y, x].IsTheLowestTile = true;
                        }

                        // Blocker layer values are copied from the level data as they are; only
                        // cells with a non-zero playableTiles value receive them.
                        levelGrid.tiles[y, x].SetSlimeOnTile(levelData.slime[y, x]);
                        levelGrid.tiles[y, x].SetCageOnTile(levelData.cage[y, x]);
                        levelGrid.tiles[y, x].SetBoxOnTile(levelData.box[y, x]);
                        levelGrid.tiles[y, x].SetStoneOnTile(levelData.stone[y, x]);
                        levelGrid.tiles[y, x].SetPotOnTile(levelData.pot[y, x]);
                        levelGrid.tiles[y, x].SetCakeOnTile(levelData.cake[y, x]);

                    }
                    else
                    {
                        levelGrid.tiles[y, x].SetTileInfo(y, x, false, false);
                    }
                }
            }

            
        }

        // The order of these passes matters. The spawner and under-unplayable flags come first,
        // because CanBeTileFilled reads spawn points row by row. Pieces are then placed, and the
        // shuffle rearranges them until MC reports a possible move.
        SetIsSpawnerUnderOnTiles(levelGrid.tiles);
        SetUnderUnPlayableTile(levelGrid.tiles);
        CanBeTileFilled(levelGrid.tiles);
        SpawnPieces(true);
        StartCoroutine(ShufflePiecesWoVase());

        tutorial.SetActive(true);
        tutorial.gameObject.GetComponent<TutorialPanel>().OpenPanel();
        firstRound = false;
    }
    /// <summary>
    /// Fills every empty cell that is playable or caged. A levelData.tiles value of 0 gets a random
    /// colour and any other value gets a dropper. Pieces already present are kept.
    /// </summary>
    private void SpawnPieces(bool showHelpAfterAWhile = false)
    {
        for (int x = 0; x < levelData.cols; x++)
        {
            for (int y = 0; y < levelData.rows; y++)
            {
                if (levelGrid.tiles[y, x].IsPlayable || levelGrid.tiles[y, x].cage.GetIsSpecial())
                {
                    if (GetPieceOnPosition(y, x) == null)
                    {
                        if (levelData.tiles[y, x] == 0)
                        {
                            SetTileStartPiece(y, x);
                        }
                        else
                        {
                            SetDropper(y, x);
                        }
                    }
                }
            }
        }

        // With the flag set, the piece returned by MC.isAnyMatch is highlighted and any different
        // earlier hint is switched off; nothing is highlighted when it returns null.
        if (showHelpAfterAWhile)
        {
            PieceController pc = MC.isAnyMatch();
            if (pc != null)
            {
                if (showingJewel != null && showingJewel != pc)
                {
                    showingJewel.ShowPiece(false);
                }
                pc.ShowPiece(true);
                showingJewel = pc;
            }
            else
            {
                Debug.Log("a");
            }
        }
    }

    // SHUFFLE

    private IEnumerator ShufflePieces()
    {
        // Animated reshuffle. Every non-dropper piece flies into the vase, a new colour layout
        // with a possible move is drawn from the same pieces, specials are placed again on cells
        // of their colour, and everything flies back. shuffling stays true throughout, so match
        // searches and boosters wait.
        shuffling = true;
        int[,] board = new int[levelData.rows, levelData.cols];
        PieceController pc = GetPieceOnPosition(0, 0);
        PieceController lastNotNullPiece = null;
        List<PieceController> pcs = new List<PieceController>();
        // Rows 1 to 5 are indexed by the piece's specType value and every row by type - 1; for
        // example, a piece of type 3 with specType 3 adds 1 to [0,2] and to [3,2].
        int[,] piecesColor = new int[6, piecesPrefabs.Length]; // [0] --> normal piec, [1] --> lineh, [2] --> linev, [3] --> bomb, [4] --> colorBomb

        vase.gameObject.SetActive(true);
        // Pieces start moving only once the vase reports OPEN.
        yield return new WaitUntil(() => vase.state == Vase.State.OPEN);

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                pc = GetPieceOnPosition(x, y);
                if (pc != null)
                {
                    pcs.Add(pc);
                    if (pc.type != PieceController.Type.NONE) piecesColor[0, (int)pc.type - 1]++;
                    if (pc.specType != PieceController.SpecialType.NONE && pc.specType != PieceController.SpecialType.DROPPER) piecesColor[(int)pc.specType, (int)pc.type - 1]++;
                    // Droppers are taken back out of the pool, so they stay on their cells, and
                    // those cells keep 0 in the new board.
                    if(pc.specType == PieceController.SpecialType.DROPPER)
                    {
                        pcs.Remove(pc);
                    }
                    else
                    {
                        pc.MoveWithPosition(vase.vaseBottomTarget.position, 0.2f);
                        lastNotNullPiece = pc;
                    }
                }
            }
        }
        
        // All pieces share the same 0.2 s move, so the wait tracks only the last piece sent.
        yield return new WaitUntil(() => !lastNotNullPiece.IsMovingP);

        vase.CloseVase(false);
        vase.Shuffle();
        AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        aS.PlayOneShot(shuffleClip, aS.volume);

        // CheckPiecesOnMap redistributes the collected pieces and MC.isMatchBoard then adjusts
        // that layout. The layout is applied only if MC.isAnyMatchOnBoard finds a move; otherwise
        // the whole coroutine runs again.
        board = CheckPiecesOnMap(pcs, piecesColor);
        PrintBoard(board);
        board = MC.isMatchBoard(board);
        PrintBoard(board);

        if (!MC.isAnyMatchOnBoard(board))
        {
            yield return ShufflePieces();
        }else
        {
            // Special cells are chosen on the new board first. DestroyPieces with
            // destroySpecialToo then removes every non-dropper piece, and new pieces are created
            // at the vase and moved to their cells later.
            List<int[]> spS = CountSpecials(piecesColor, board);
            DestroyPieces(false, -1, true);
            for (int y = 0; y < levelData.cols; y++)
            {
                for (int x = 0; x < levelData.rows; x++)
                {
                    // board value - 1 is the prefab index, so a cell left at 0 passes -1 and rolls
                    // a random colour.
                    if ((levelGrid.tiles[x, y].IsPlayable && levelGrid.tiles[x, y].CanBeFilled)  || (!levelGrid.tiles[x, y].IsPlayable && levelGrid.tiles[x, y].cage.GetIsSpecial()))
                    {
                        if (GetPieceOnPosition(x, y) == null)
                        {
                            SetTileStartPiece(x, y, board[x, y] - 1, vase.vaseBottomTarget.position);
                            // spS holds {row, column, special, colour} entries from CountSpecials.
                            // Each cell takes at most one entry, which is removed once used.
                            int[] spAt = spS.Find(sp => sp[0] == x && sp[1] == y);
                            if (spAt != null)
                            {
                                // The value mapping below turns spAt[2] 1 into 2 and 2 into 1,
                                // while 3 and above pass unchanged.
                                Debug.Log(GetPieceOnPosition(x, y) + " specType --> " + spAt[2]);
                                // ChangeSpecialType numbers LINEV 1 and LINEH 2, the other way round from SpecialType
                                GetPieceOnPosition(x, y).ChangeSpecialType(spAt[2] < 3 ? 3 - spAt[2] : spAt[2], false, true);
                                spS.Remove(spAt);
                            }
                        }
                    }
                }
            }
        }
 
        // Fixed pause with the vase closed before it opens again.
        yield return new WaitForSeconds(1f);

        vase.OpenVase();
        for (int y = 0; y < levelData.cols; y++)
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                pc = GetPieceOnPosition(x, y);
                if (pc != null)
                {
                    // Grid coordinates were already set by SetTileStartPiece; only the transforms
                    // travel back from the vase.
                    pc.Move(GetWorldPosition(pc.CurrentX, pc.CurrentY), 0.2f);
                    lastNotNullPiece = pc;
                }
            }
        }
         // The last piece sent stands for all of them, since every piece shares the same 0.2 s
         // move.
         yield return new WaitUntil(() => !lastNotNullPiece.IsMoving);

        vase.CloseVase(true);

        shuffling = false;
    }
    /// <summary>
    /// Instant reshuffle used when the board is first built. It uses the same redistribution as
    /// ShufflePieces but has no vase, no animation and no special placement, and it retries until
    /// MC finds a possible move.
    /// </summary>
    private IEnumerator ShufflePiecesWoVase()
    {
        // Every attempt counts, recursive ones included. After three layouts without a move, the
        // fourth attempt clears the board and spawns fresh random pieces before drawing again.
        shufflingTimes++;

        if (shufflingTimes > 3)
        {
            DestroyPieces(false, -1, true);
            SpawnPieces(true);
            shufflingTimes = 0;
        }

        int[,] board = new int[levelData.rows, levelData.cols];
        int[,] piecesColor = new int[6, piecesPrefabs.Length]; // [0] --> normal piec, [1] --> lineh, [2] --> linev, [3] --> bomb, [4] --> colorBomb
        List<PieceController> pcs = new List<PieceController>();

        PieceController pc = GetPieceOnPosition(0, 0);

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                pc = GetPieceOnPosition(x, y);
                if (pc != null)
                {
                    pcs.Add(pc);
                    if (pc.type != PieceController.Type.NONE) piecesColor[0, (int)pc.type - 1]++;
                    if (pc.specType != PieceController.SpecialType.NONE && pc.specType != PieceController.SpecialType.DROPPER) piecesColor[(int)pc.specType, (int)pc.type - 1]++;
                    if(pc.specType == PieceController.SpecialType.DROPPER)
                    {
                        pcs.Remove(pc);
                    }
                }
            }
        }
        board = CheckPiecesOnMap(pcs, piecesColor);

        Debug.Log("CurrentBoard:");
        PrintBoard(board);
        board = MC.isMatchBoard(board);
        Debug.Log("NewBoard:");
        PrintBoard(board);

        if (!MC.isAnyMatchOnBoard(board))
        {
            // A layout without a move starts a nested attempt. yield break then stops this call
            // from also applying its own rejected board.
            yield return ShufflePiecesWoVase();
            yield break;
        }
        DestroyPieces(false, -1, true);
        for (int y = 0; y < levelData.cols; y++)
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                // Every cell that is playable, or unplayable but caged, and now has no piece
                // receives the colour chosen for it in the new board.
                if (levelGrid.tiles[x, y].IsPlayable || (levelGrid.tiles[x, y].IsPlayable == false && levelGrid.tiles[x, y].cage.GetIsSpecial()))
                {
                    if (GetPieceOnPosition(x, y) == null)
                    {
                        SetTileStartPiece(x, y, board[x, y] - 1);
                    }
                }
            }
        }

        for (int y = 0; y < levelData.cols; y++)
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                pc = GetPieceOnPosition(x, y);
                if (pc != null)
                {
                    // Pieces are placed on their cells at once, without animation.
                    pc.transform.localPosition = GetWorldPosition(pc.CurrentX, pc.CurrentY);
                }
            }
        }

        shuffling = false;
        // Recounting droppers makes the dropper queue match the new board.
        CountDroppersOnBoard();

    }
    /// <summary>
    /// Builds a [row, column] board of type values. For every occupied non-dropper cell that is
    /// playable or caged, it draws a random piece from pcs without putting it back, so colour
    /// counts stay the same; three pieces of one type and two of another still give three and two
    /// in a new order.
    /// </summary>
    private int[,] CheckPiecesOnMap(List<PieceController> pcs, int[,] piecesColor)
    {
        int[,] board = new int[levelData.rows, levelData.cols];

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                PieceController pc = GetPieceOnPosition(x, y);

                if (levelGrid.tiles[x, y].IsPlayable || (levelGrid.tiles[x, y].IsPlayable == false && levelGrid.tiles[x, y].cage.GetIsSpecial()))
                {
                    if (board[x, y] == 0 && pcs.Count > 0 && pc != null && pc.specType != PieceController.SpecialType.DROPPER)
                    {
                        int index = Random.Range(0, pcs.Count);
                        PieceController pc2 = pcs[index];
                        pcs.Remove(pc2);
                        board[x, y] = (int)pc2.type;
                        // Keeps row 0 of piecesColor in step with each draw.
                        piecesColor[0, board[x, y] - 1]--;
                        continue;
                    }
                }
                // Unplayable cells, and empty cells that cannot be filled, are set to 0
                // explicitly.
                if (levelGrid.tiles[x, y].IsPlayable == false || (!levelGrid.tiles[x, y].CanBeFilled && pc == null))
                {
                    board[x, y] = 0;
                }
            }
        }
        return board;
    }
    /// <summary>
    /// Places every special counted in rows 1 and above of piecesColor. It picks a random (special,
    /// colour) pair that still has stock, then a random playable cell of that colour on the board
    /// that is not taken yet.
    /// </summary>
    private List<int[]> CountSpecials(int[,] piecesColor, int[,] board)
    {
        List<int[]> pcS = new List<int[]>();
        // Count Specials
        int specials = 0;
        for (int i = 1; i < piecesColor.GetLength(0); i++)
        {
            for (int j = 0; j < piecesColor.GetLength(1); j++)
            {
                specials += piecesColor[i, j];
            }
        }

        for (int i = 0; i < specials; i++)
        {
            int tSpecial = 0;
            int tColor = 0;
            int tX = 0;
            int tY = 0;
            do
            {
                tSpecial = Random.Range(1, piecesColor.GetLength(0));
                tColor = Random.Range(0, piecesColor.GetLength(1));
            }
            while (piecesColor[tSpecial, tColor] == 0);
            do
            {
                tX = Random.Range(0, board.GetLength(0));
                tY = Random.Range(0, board.GetLength(1));
            }
            while (!levelGrid.tiles[tX, tY].IsPlayable || board[tX, tY] != tColor + 1 || pcS.Exists(p => p[0] == tX && p[1] == tY));
            // Consuming the stock here keeps the same special from being placed twice.
            piecesColor[tSpecial, tColor]--;

            pcS.Add(new int[]{tX,tY,tSpecial,tColor});
        }

        return pcS;
    }

    /// <summary>
    /// Writes the board to the log as one text line per row, with values separated by spaces.
    /// </summary>
    private void PrintBoard(int[,] board)
    {
        StringBuilder sb = new StringBuilder();
        for (int r = 0; r < board.GetLength(0); r++)
        {
            sb.AppendLine();
            for (int c = 0; c < board.GetLength(1); c++)
            {
                sb.Append(board[r, c]);
                sb.Append(' ');
            }
        }
        Debug.Log(sb.ToString());
    }

    // Set on Grid and PiecesGrid
    public void SetTileStartPiece(int x, int y, int color = -1, Vector3? customPosition = null)
    {
        // color -1 rolls a random prefab index from 7 - numberOfColors up to the last prefab;
        // seven prefabs and 5 colours give indices 2 to 6. With greenGoal the upper bound grows by
        // 2 and both overflow values map to index 0, so index 0 comes up 2 times in 7.
        if (color == -1)
        {
            int tilesCount = 8 - levelData.numberOfColors - 1;

            if (greenGoal)
            {
                color = Random.Range(tilesCount, piecesPrefabs.Length + 2);
                if (color >= piecesPrefabs.Length)
                {
                    color = 0;
                }
            }
            else
            {
                color = Random.Range(tilesCount, piecesPrefabs.Length);
            }
        }
        GameObject pieces = Instantiate(piecesPrefabs[color], Vector3.zero, Quaternion.identity, piecesParent);
        pieces.transform.SetParent(piecesParent);
        // The collider covers a full cell step, gap included.
        pieces.GetComponent<BoxCollider2D>().size = new Vector2(tileSize + gap, tileSize + gap);
        // A given customPosition is a world position, such as the vase target; otherwise the piece
        // is placed at its cell's local position.
        if(customPosition == null)
        {

            pieces.transform.localPosition = GetWorldPosition(x, y);
        }
        else
        {
            pieces.transform.position = customPosition.Value;
        }
        PieceController pi = pieces.GetComponent<PieceController>();
        // CurrentX is the row and CurrentY the column; registering under column y makes the piece
        // visible to GetPieceOnPosition.
        pi.CurrentX = x;
        pi.CurrentY = y;

        SetPieceInfoToArray(y, pi);
    }

    /// <summary>
    /// Places a dropper at (x, y) the same way SetTileStartPiece places a coloured piece, but
    /// without a colour roll.
    /// </summary>
    public void SetDropper(int x, int y)
    {
        GameObject pieces = Instantiate(dropper, Vector3.zero, Quaternion.identity, piecesParent);
        pieces.transform.SetParent(piecesParent);
        pieces.GetComponent<BoxCollider2D>().size = new Vector2(tileSize + gap, tileSize + gap);
        pieces.transform.localPosition = GetWorldPosition(x, y);
        PieceController pi = pieces.GetComponent<PieceController>();
        pi.CurrentX = x;
        pi.CurrentY = y;
        SetPieceInfoToArray(y, pi);
    }

    /// <summary>
    /// Spawns one piece per target row in row[]. The pieces stack above the spawn cell, with the
    /// i-th one (i + 1) cells higher, and each falls to its target. It returns the first piece that
    /// got a target, or null.
    /// </summary>
    public PieceController SpawnPiecesOnStart(int[] row, int rowOfSpawnPoint, int col, int color = -1)
    {
        spawning = true;

        bool randomColor = false;
        PieceController firstPieceToSpawn = null;
        if (color == -1)
        {
            randomColor = true;
        }

        for (int i = 0; i < row.Length; i++)
        {

            if (randomColor)
            {
                int tilesCount = 8 - levelData.numberOfColors - 1;

                if (greenGoal)
                {
                    color = Random.Range(tilesCount, piecesPrefabs.Length + 2);
                    if (color >= piecesPrefabs.Length)
                    {
                        color = 0;
                    }
                }
                else
                {
                    color = Random.Range(tilesCount, piecesPrefabs.Length);
                }
            }

            // Spawning stops once piecesParent has at least as many children as playable cells
            // plus cages. Objects passed to Destroy stay children until Unity removes them at the
            // end of the frame, so they still count here.
            if (piecesParent.childCount >= GetPlayAbleTiles() + CountCageOnBoard())
            {
                spawning = false;
                return firstPieceToSpawn;
            }

            GameObject pc;

            // Queued droppers take precedence over the colour rolled for this slot.
            if (hasToSpawnDropper > 0)
            {
                pc = Instantiate(dropper, Vector3.zero, Quaternion.identity, piecesParent);
                hasToSpawnDropper--;
            }
            else
            {
                pc = Instantiate(piecesPrefabs[color], Vector3.zero, Quaternion.identity, piecesParent);
            }
            pc.transform.SetParent(piecesParent);
            pc.GetComponent<BoxCollider2D>().size = new Vector2(tileSize + gap, tileSize + gap);
            Vector3 targetPosition = GetWorldPosition(rowOfSpawnPoint, col);
            // Upward offset: with tileSize 128 and gap 0, the first piece starts 128 above the
            // spawn cell and the second 256 above it.
            targetPosition = new Vector3(targetPosition.x, targetPosition.y + (gap + tileSize) * (i + 1), targetPosition.z);
            pc.transform.localPosition = targetPosition;
            PieceController pcP = pc.GetComponent<PieceController>();

            // An occupied target gets no piece; the spawned object is destroyed again.
            if (CanBeMoveToTheTile(row[i], col))
            {
                // Fall time is fillTime times (target row minus the CurrentX the new piece carries
                // before it is set, plus i), so pieces higher in the stack fall longer.
                pcP.Move(GetWorldPosition(row[i], col), fillTime * (row[i] - pcP.CurrentX + i), false, true);

                if (firstPieceToSpawn == null)
                {
                    firstPieceToSpawn = pcP;
                }
                pcP.CurrentX = row[i];
                pcP.CurrentY = col;
                SetPieceInfoToArray(col, pcP);
            }
            else
            {
                Destroy(pcP.gameObject);
            }
        }

        spawning = false;
        return firstPieceToSpawn;
    }

    /// <summary>
    /// Places pieces above a column's spawn point without moving them. The i-th piece is registered
    /// at row rowOfSpawnPoint - i and drawn (i + 1) cells above the spawn cell; spawn row 2 with
    /// three pieces gives rows 2, 1 and 0. UpdateColUnderPlayable moves them afterwards.
    /// </summary>
    public List<PieceController> SpawnPiecesOnStartWithOutMove(int numberOfPieces, int rowOfSpawnPoint, int col, int color = -1)
    {
        // -1 means the column has no playable spawn point, so nothing is spawned.
        if (rowOfSpawnPoint == -1) return new List<PieceController>();

        bool randomColor = false;
        List<PieceController> pcs = new List<PieceController>();

        if (color == -1)
        {
            randomColor = true;
        }

        for (int i = 0; i < numberOfPieces; i++)
        {
            if (piecesParent.childCount >= GetPlayAbleTiles() + CountCageOnBoard())
            {
                return pcs;
            }

            if (randomColor)
            {
                int tilesCount = 8 - levelData.numberOfColors - 1;

                if (greenGoal)
                {
                    color = Random.Range(tilesCount, piecesPrefabs.Length + 2);
                    if (color >= piecesPrefabs.Length)
                    {
                        color = 0;
                    }
                }
                else
                {
                    color = Random.Range(tilesCount, piecesPrefabs.Length);
                }
            }

            GameObject pc;

            if (hasToSpawnDropper > 0)
            {
                pc = Instantiate(dropper, Vector3.zero, Quaternion.identity, piecesParent);
                hasToSpawnDropper--;
            }
            else
            {
                pc = Instantiate(piecesPrefabs[color], Vector3.zero, Quaternion.identity, piecesParent);
            }
            pc.transform.SetParent(piecesParent);
            pc.GetComponent<BoxCollider2D>().size = new Vector2(tileSize + gap, tileSize + gap);
            Vector3 targetPosition = GetWorldPosition(rowOfSpawnPoint, col);
            targetPosition = new Vector3(targetPosition.x, targetPosition.y + (gap + tileSize) * (i + 1), targetPosition.z);
            pc.transform.localPosition = targetPosition;
            PieceController pcP = pc.GetComponent<PieceController>();

            pcP.CurrentX = rowOfSpawnPoint - i;
            pcP.CurrentY = col;
            SetPieceInfoToArray(col, pcP);
            pcs.Add(pcP);
        }

        return pcs;
    }

    // INPUT
    public bool isDragCorrect(Drag dragData)
    {
        // Swaps are refused while dontDrag is set (the flag is consumed here), after a result
        // screen, or while a booster other than the swap booster is selected.
        if(dontDrag || finalScreenWasSet || ((selectedPower != null && selectedPower.type != 6)))
        {
            dontDrag = false;
            return false;
        }

        // An end of -1 means no target cell was set; swaps also need at least one move left.
        if (dragData.endX == -1 || dragData.endY == -1 || moves <= 0)
        {
            return false;
        }

        // A piece on a caged cell cannot be swapped.
        if (GetTile(dragData.endX, dragData.endY).cage.GetIsSpecial() || GetTile(dragData.startX, dragData.startY).cage.GetIsSpecial())
        {
            return false;
        }

        // Only orthogonal neighbours pass: the same column with rows one apart, or the same row
        // with columns one apart. (2,3) to (3,3) passes, while (2,3) to (3,4) and (2,3) to (2,3)
        // fail.
        if (dragData.startY == dragData.endY)
        {
            if(dragData.endX == dragData.startX + 1)
            {
                return true;
            }
            else if(dragData.endX == dragData.startX - 1)
            {
                return true;
            }
            return false;
        }
        else if(dragData.startX == dragData.endX)
        {
            if(dragData.endY == dragData.startY + 1)
            {
                return true;
            }
            else if(dragData.endY == dragData.startY - 1)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Performs one swap. The pair exchange grid coordinates and animate, then the swap resolves as
    /// a special combo, a normal match, or a swap back when nothing matches. Combos and matches
    /// spend a move; with the swap booster no move is spent and a swap without a match stays in
    /// place.
    /// </summary>
    public IEnumerator MakeDrag(Drag dragData)
    {
        PieceController startTile = null;
        PieceController endTile = null;
        // Each new swap restarts combo counting and the one-shot combo texts.
        combos = 0;
        greatPrinted = false;
        perfectPrinted = false;
        if (showingJewel != null) showingJewel.ShowPiece(false);

        // Caged cells end the swap before anything moves.
        if (levelGrid.tiles[dragData.startX, dragData.startY].cage.GetIsSpecial() || levelGrid.tiles[dragData.endX, dragData.endY].cage.GetIsSpecial()) yield break;

        startTile = GetPieceOnPosition(dragData.startX, dragData.startY);
        endTile = GetPieceOnPosition(dragData.endX, dragData.endY);

        if (startTile == null || endTile == null) yield break;

        // Both pieces leave their column lists until the move ends and are added again under their
        // new column afterwards; each removal also raises wasUpdatingCols.
        RemovePieceInfoToArray(startTile.CurrentY, startTile);
        RemovePieceInfoToArray(endTile.CurrentY, endTile);

        int tX = startTile.CurrentX;
        int tY = startTile.CurrentY;
        startTile.CurrentX = endTile.CurrentX;
        startTile.CurrentY = endTile.CurrentY;
        endTile.CurrentX = tX;
        endTile.CurrentY = tY;


        AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        aS.PlayOneShot(swapClips[0], aS.volume);

        startTile.Move(GetWorldPosition(startTile.CurrentX, startTile.CurrentY), swapTime);
        endTile.Move(GetWorldPosition(endTile.CurrentX, endTile.CurrentY), swapTime);

        // Plays the "Move" animation on the tile now under startTile, which is the drag's end
        // cell.
        GetTile(startTile.CurrentX, startTile.CurrentY).transform.GetChild(1).gameObject.GetComponent<Animator>().Play("Move");

        // Holds the moving-piece counter a little past the swap, so Update's idle check does not
        // pass mid-animation.
        StartCoroutine(SetMovingPiecesAfter(swapTime + 0.2f));

        yield return new WaitUntil(() => !startTile.IsMoving && !endTile.IsMoving);

        SetPieceInfoToArray(startTile.CurrentY, startTile);
        SetPieceInfoToArray(endTile.CurrentY, endTile);
        // Two results from MC.isMatch for the same drag, the second with the extra flag. Each
        // carries piecesInMatch, colsToChange and changePieceToType, which the branches below
        // read.
        MatchController.ToReturn[] tr = new MatchController.ToReturn[2];
        tr[0] = MC.isMatch(dragData);
        tr[1] = MC.isMatch(dragData, true);

        // Special combos are tested before normal matching, and the specific pairs before the
        // general colour-bomb branch, which would also accept two colour bombs or a colour bomb
        // with a line. Reordering these branches changes which rule applies.
        if (selectedPower == null || selectedPower.type != 6)
        {
            if(startTile.specType == PieceController.SpecialType.LINEH && endTile.specType == PieceController.SpecialType.LINEH)
            {
                Moves--;

                // endTile switches to value 1 under ChangeSpecialType's numbering, so the two line
                // pieces no longer share one orientation before both are destroyed.
                endTile.ChangeSpecialType(1, true, true);
                startTile.DestroyPiece(1,true,true,true);
                endTile.DestroyPiece(1, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.LINEV && endTile.specType == PieceController.SpecialType.LINEV)
            {
                Moves--;

                // Here startTile switches to value 2, the other orientation under the same
                // numbering, before both pieces are destroyed.
                startTile.ChangeSpecialType(2, true, true);
                startTile.DestroyPiece(1, true, true, true);
                endTile.DestroyPiece(1, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.LINEH && endTile.specType == PieceController.SpecialType.LINEV || startTile.specType == PieceController.SpecialType.LINEV && endTile.specType == PieceController.SpecialType.LINEH)
            {
                Moves--;

                startTile.DestroyPiece(1, true, true, true);
                endTile.DestroyPiece(1, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.BOMB && endTile.specType == PieceController.SpecialType.LINEV)
            {
                Moves--;

                startTile.DestroyPiece(0, true, true, true);
                endTile.DestroyPiece(3, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.LINEV && endTile.specType == PieceController.SpecialType.BOMB)
            {
                Moves--;

                startTile.DestroyPiece(3, true, true, true);
                endTile.DestroyPiece(0, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.BOMB && endTile.specType == PieceController.SpecialType.LINEH)
            {
                Moves--;

                startTile.DestroyPiece(0, true, true, true);
                endTile.DestroyPiece(3, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.LINEH && endTile.specType == PieceController.SpecialType.BOMB)
            {
                Moves--;

                startTile.DestroyPiece(3, true, true, true);
                endTile.DestroyPiece(0, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.BOMB && endTile.specType == PieceController.SpecialType.BOMB)
            {
                Moves--;
                
                startTile.DestroyPiece(3, true, true, true);
                endTile.DestroyPiece(3, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.COLORBOMB && endTile.specType == PieceController.SpecialType.LINEV || startTile.specType == PieceController.SpecialType.COLORBOMB && endTile.specType == PieceController.SpecialType.LINEH)
            {
                Moves--;

                // Every piece sharing the line's colour, colour bombs excluded, becomes a random
                // line: Random.Range(1, 3) gives 1 or 2. All of them are then destroyed, followed
                // by the colour bomb; the mirrored branch below does the same for the reverse
                // drag.
                List<PieceController> pcs = GetPiecesByColor(endTile);
                foreach(PieceController i in pcs)
                {
                    i.ChangeSpecialType(Random.Range(1, 3), true, false);
                }
                foreach (PieceController i in pcs)
                {
                    if(i == startTile)
                    {
                        i.DestroyPiece(1, true, true, true);
                    }
                    else
                    {
                        i.DestroyPiece(1, true, true, false);
                    }
                }
                startTile.DestroyPiece(1, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.LINEV && endTile.specType == PieceController.SpecialType.COLORBOMB || startTile.specType == PieceController.SpecialType.LINEH && endTile.specType == PieceController.SpecialType.COLORBOMB)
            {
                Moves--;

                List<PieceController> pcs = GetPiecesByColor(startTile);
                foreach (PieceController i in pcs)
                {
                    i.ChangeSpecialType(Random.Range(1, 3), true, false);
                }
                foreach (PieceController i in pcs)
                {
                    if (i == endTile)
                    {
                        i.DestroyPiece(1, true, true, true);
                    }
                    else
                    {
                        i.DestroyPiece(1, true, true, false);
                    }
                }
                endTile.DestroyPiece(1, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.COLORBOMB && endTile.specType == PieceController.SpecialType.BOMB || startTile.specType == PieceController.SpecialType.BOMB && endTile.specType == PieceController.SpecialType.COLORBOMB)
            {
                Moves--;

                // Every piece of the bomb's colour becomes value 3 and is destroyed, after the
                // colour bomb itself is destroyed.
                List<PieceController> pcs = new List<PieceController>();
                if (startTile.specType == PieceController.SpecialType.BOMB)
                {
                    pcs = GetPiecesByColor(startTile);
                    endTile.DestroyPiece(1, true, true, true);
                }
                else
                {
                    pcs = GetPiecesByColor(endTile);
                    startTile.DestroyPiece(1, true, true, true);
                }

                foreach (PieceController i in pcs)
                {
                    i.ChangeSpecialType(3, true, false);
                }
                foreach (PieceController i in pcs)
                {
                    i.DestroyPiece(1, true, true, false);
                }
            }
            else if (startTile.specType == PieceController.SpecialType.COLORBOMB && endTile.specType == PieceController.SpecialType.COLORBOMB)
            {
                Moves--;

                // Without destroySpecialToo, every plain piece on the board is destroyed, while
                // specials and droppers stay; then both colour bombs are destroyed.
                DestroyPieces(true);
                startTile.DestroyPiece(1, true, true, true);
                endTile.DestroyPiece(1, true, true, true);
            }
            else if (startTile.specType == PieceController.SpecialType.COLORBOMB && endTile.specType != PieceController.SpecialType.DROPPER || endTile.specType == PieceController.SpecialType.COLORBOMB && startTile.specType != PieceController.SpecialType.DROPPER)
            {
                // A colour bomb with any non-dropper partner destroys every piece of the partner's
                // colour. Blockers next to those pieces are hit, then the bomb's own neighbours
                // are hit and the bomb is destroyed.
                Moves--;

                List<PieceController> pcs = new List<PieceController>();
                if (startTile.specType == PieceController.SpecialType.COLORBOMB)
                {
                    pcs = GetPiecesByColor(endTile);
                }
                else if (endTile.specType == PieceController.SpecialType.COLORBOMB)
                {
                    pcs = GetPiecesByColor(startTile);
                }

                bool[] matchedCols = new bool[levelData.cols];
                foreach (PieceController pc in pcs)
                {
                    matchedCols[pc.CurrentY] = true;
                    pc.DestroyPiece(1, true, true, true);
                }

                LookAtSpecialNearMatch(pcs.ToArray());

                if (startTile.specType == PieceController.SpecialType.COLORBOMB)
                {
                    LookAtSpecialNearMatch(startTile);
                    startTile.DestroyPiece(1, true, true, true);
                }
                else if (endTile.specType == PieceController.SpecialType.COLORBOMB)
                {
                    LookAtSpecialNearMatch(endTile);
                    endTile.DestroyPiece(1, true, true, true);
                }
            }
            else if (tr[0].piecesInMatch.Length == 0 && tr[1].piecesInMatch.Length == 0)
            {
                // Nothing matched either way. The swap is undone with the same remove, exchange
                // and re-add steps, using the second swap sound and spending no move, and the hint
                // is refreshed.
                RemovePieceInfoToArray(startTile.CurrentY, startTile);
                RemovePieceInfoToArray(endTile.CurrentY, endTile);

                int tX2 = startTile.CurrentX;
                int tY2 = startTile.CurrentY;
                startTile.CurrentX = endTile.CurrentX;
                startTile.CurrentY = endTile.CurrentY;
                endTile.CurrentX = tX2;
                endTile.CurrentY = tY2;
                
                aS.PlayOneShot(swapClips[1], aS.volume);

                startTile.Move(GetWorldPosition(startTile.CurrentX, startTile.CurrentY), swapTime);
                endTile.Move(GetWorldPosition(endTile.CurrentX, endTile.CurrentY), swapTime);

                StartCoroutine(SetMovingPiecesAfter(swapTime + 0.2f));

                yield return new WaitUntil(() => !startTile.IsMoving && !endTile.IsMoving);

                SetPieceInfoToArray(startTile.CurrentY, startTile);
                SetPieceInfoToArray(endTile.CurrentY, endTile);

                PieceController pc = MC.isAnyMatch();
                if (pc != null)
                {
                    if (showingJewel != null && showingJewel != pc)
                    {
                        showingJewel.ShowPiece(false);
                    }
                    pc.ShowPiece(true);
                    showingJewel = pc;
                }
                else
                {
                    Debug.Log("b");
                }
            }
            else
            {
                // A normal match spends one move. Blockers next to the matched pieces are hit
                // before the pieces are removed or merged.
                Moves--;

                wasMatched = true;
                int[] cols = new int[levelData.cols];

                if (tr[0].piecesInMatch.Length != 0)
                {
                    for (int i = 0; i < levelData.cols; i++)
                    {
                        cols[i] += tr[0].colsToChange[i];
                    }
                }
                if (tr[1].piecesInMatch.Length != 0)
                {
                    for (int i = 0; i < levelData.cols; i++)
                    {
                        cols[i] += tr[1].colsToChange[i];
                    }
                }

                LookAtSpecialNearMatch(tr[0].piecesInMatch);
                LookAtSpecialNearMatch(tr[1].piecesInMatch);

                // Matches of fewer than four pieces are destroyed at once. Four or more merge into
                // the special chosen by MC at index 2 of piecesInMatch.
                if (tr[0].piecesInMatch.Length < 4)
                {
                    MoveAndDestroyAllPiecesInMatch(tr[0].piecesInMatch, true);
                }
                else
                {
                    MoveAndDestroyAllPiecesInMatch(tr[0].piecesInMatch, false, tr[0].changePieceToType);
                }
                if (tr[1].piecesInMatch.Length < 4)
                {
                    MoveAndDestroyAllPiecesInMatch(tr[1].piecesInMatch, true);
                }
                else
                {
                    MoveAndDestroyAllPiecesInMatch(tr[1].piecesInMatch, false, tr[1].changePieceToType);
                }
            }
        }
        else
        {
            // The swap booster spends the booster instead of a move and marks the board dirty.
            // Matches on either side are resolved as usual, and a swap without a match is not
            // undone.
            if (showingJewel != null) showingJewel.ShowPiece(false);
            selectedPower.UsePower();
            selectedPower.Select();
            wasUpdatingCols = true;

            int[] cols = new int[levelData.cols];

            if (tr[0].piecesInMatch.Length != 0)
            {
                for (int i = 0; i < levelData.cols; i++)
                {
                    cols[i] += tr[0].colsToChange[i];
                }
                
                LookAtSpecialNearMatch(tr[0].piecesInMatch);
                if (tr[0].piecesInMatch.Length < 4)
                {
                    MoveAndDestroyAllPiecesInMatch(tr[0].piecesInMatch, true);
                }
                else
                {
                    MoveAndDestroyAllPiecesInMatch(tr[0].piecesInMatch, false, tr[0].changePieceToType);
                }
            }
            if (tr[1].piecesInMatch.Length != 0)
            {
                for (int i = 0; i < levelData.cols; i++)
                {
                    cols[i] += tr[1].colsToChange[i];
                }

                LookAtSpecialNearMatch(tr[1].piecesInMatch);
                if (tr[1].piecesInMatch.Length < 4)
                {
                    MoveAndDestroyAllPiecesInMatch(tr[1].piecesInMatch, true);
                }
                else
                {
                    MoveAndDestroyAllPiecesInMatch(tr[1].piecesInMatch, false, tr[1].changePieceToType);
                }
            }
        }
    }

    /// <summary>
    /// Resolves one match and adds one to combos. With destroyImmidately every piece is destroyed.
    /// Otherwise pcs[2] is the anchor: plain pieces slide onto it and leave their column lists,
    /// specials in the match are destroyed, and a changePieceTo of 0 or more turns the anchor into
    /// that special. Callers pass destroyImmidately for fewer than four pieces, so pcs[2] exists
    /// whenever it is read.
    /// </summary>
    public void MoveAndDestroyAllPiecesInMatch(PieceController[] pcs, bool destroyImmidately = false, int changePieceTo = -1)
    {
        bool[] matchedCols = new bool[levelData.cols];
        combos++;

        foreach (PieceController pc in pcs)
        {
            matchedCols[pc.CurrentY] = true;

            if (destroyImmidately)
            {
                pc.DestroyPiece(1,true,true,true);
            }
            else if (!GetTile(pc.CurrentX, pc.CurrentY).cage.GetIsSpecial())
            {
                if (changePieceTo == -1)
                {
                    // With no special to create, the anchor stays registered; if it is plain, it
                    // slides onto its own cell along with the others.
                    if (pc != pcs[2])
                    {
                        RemovePieceInfoToArray(pc.CurrentY, pc);
                    }

                    if (pc.specType == PieceController.SpecialType.NONE)
                    {
                        pc.Move(GetWorldPosition(pcs[2].CurrentX, pcs[2].CurrentY), fillTime, true);
                        StartCoroutine(SetMovingPiecesAfter(fillTime + 0.2f));
                    }
                    else
                    {
                        pc.DestroyPiece(1, true, true, true);
                    }

                }
                else
                {
                    if (pc == pcs[2])
                    {
                        pc.ChangeSpecialType(changePieceTo, true, true);
                    }
                    else
                    {

                        RemovePieceInfoToArray(pc.CurrentY, pc);

                        if (pc.specType == PieceController.SpecialType.NONE)
                        {
                            pc.Move(GetWorldPosition(pcs[2].CurrentX, pcs[2].CurrentY), fillTime, true);
                            StartCoroutine(SetMovingPiecesAfter(fillTime + 0.2f));
                        }
                        else
                        {
                            pc.DestroyPiece(1, true, true, true);
                        }
                    }
                }
            }
            else
            {
                // A matched piece on a caged cell stays where it is, and the cage loses one layer
                // instead.
                TileInfo tile = GetTile(pc.CurrentX, pc.CurrentY);
                tile.cage.SetState(tile, tile.cage.GetState() - 1);
            }
        }

    }

    // UPDATE TILES

    public IEnumerator UpdateCol(int x, int y, bool waitUntil = false)
    {
        // Refills one column y. The incoming x serves only as a -1 guard: the start row becomes
        // the first entry of GetXValueOfEmptyTiles, and each later entry, the lowest gap of a run
        // below an unplayable cell, goes to UpdateColUnderPlayable.
        if (x == -1) yield break;
        List<int> ii = GetXValueOfEmptyTiles(y);
        for (int ix = 0; ix < ii.Count; ix++)
        {
            if (ix == 0)
            {
                x = ii[ix];
            }
            else
            {
                StartCoroutine(UpdateColUnderPlayable(ii[ix], y));
            }
        }

        // The column is listed as busy so UpdateColUnderPlayable waits for this run; it is removed
        // again at the end.
        if (x > 0 && x < levelData.rows ) colsInUpdateCol.Add(y);

        if (x < 0 || x > levelData.rows - 1 || y < 0 || y > levelData.cols - 1) yield break;

        // When asked, the run waits until no piece reports MustEnd and no timer is running before
        // anything falls.
        if(waitUntil)
        {
            yield return new WaitUntil(() => GetNumberOfPiecesToDestroy() < 1);
        }

        int xValueOfSpawnpointUpperPlayableTile = -1;
        List<int> xValuesOfEmptyTilesDown = new List<int>();
        List<PieceController> pcs = new List<PieceController>();

        // Walks up from x. A playable spawn point reached before any unplayable cell feeds this
        // run; reaching an unplayable cell first leaves -1, so nothing new is spawned.
        for (int i = x; i >= 0; i--)
        {
            if (levelGrid.tiles[i, y].IsSpawnPoint && levelGrid.tiles[i, y].IsPlayable)
            {
                xValueOfSpawnpointUpperPlayableTile = i;
                break;
            }
            else if (!levelGrid.tiles[i, y].IsPlayable)
            {
                xValueOfSpawnpointUpperPlayableTile = -1;
                break;
            }
        }
        // Collects, from bottom to top up to the first unplayable cell, the landing rows (cells
        // not flagged IsUnderUnplayable) and the pieces found. A piece resting directly on an
        // unplayable cell is taken out of both lists.
        for (int i = x; i >= 0; i--)
        {
            if (!levelGrid.tiles[i, y].IsPlayable)
            {
                break;
            }

            PieceController pc = GetPieceOnPosition(i, y);
            if (!levelGrid.tiles[i, y].IsUnderUnplayable)
            {
                xValuesOfEmptyTilesDown.Add(i);
            }
            if (pc != null)
            {
                pcs.Add(pc);
            }
            if (i + 1 < levelData.rows && !levelGrid.tiles[i + 1, y].IsPlayable && pc != null)
            {
                pcs.Remove(pc);
                xValuesOfEmptyTilesDown.Remove(i);
            }
        }

        List<int> ints = new List<int>();

        // Landing rows beyond the number of pieces must be filled by spawning; landing rows [5, 4,
        // 3, 2] with two pieces leave rows 3 and 2 to spawn.
        if (xValueOfSpawnpointUpperPlayableTile != -1)
        {
            for (int i = 0; i < xValuesOfEmptyTilesDown.Count; i++)
            {
                if (i >= pcs.Count)
                {
                    ints.Add(xValuesOfEmptyTilesDown[i]);
                }
            }
        }

        // The i-th piece goes to the i-th landing row in fillTime per row, with fillTime as the
        // minimum; pieces at rows 3 and 1 go to rows 5 and 4, taking 2 and 3 fillTime. A piece
        // already moving is skipped but still uses up its slot.
        for (int i = 0; i < pcs.Count; i++)
        {
            if (!pcs[i].IsMoving)
            {
                if (i >= xValuesOfEmptyTilesDown.Count)
                {
                    break;
                }

                float time = fillTime * (xValuesOfEmptyTilesDown[i] - pcs[i].CurrentX);
                if (time == 0) time = fillTime;

                pcs[i].Move(GetWorldPosition(xValuesOfEmptyTilesDown[i], y), time, false, true);
                pcs[i].CurrentX = xValuesOfEmptyTilesDown[i];
                pcs[i].CurrentY = y;

                wasUpdatingCols = true;
            }
        }

        if (xValueOfSpawnpointUpperPlayableTile != -1)
        {
            SpawnPiecesOnStart(ints.ToArray(), xValueOfSpawnpointUpperPlayableTile, y, -1);
        }

        colsInUpdateCol.Remove(y);
    }
    /// <summary>
    /// Fills a gap in column y that sits under an unplayable cell, which the column's own spawn
    /// point cannot reach. Pieces in that run fall first; then, once all movement and UpdateCol
    /// runs end, pieces are pulled diagonally from the right neighbour column, or else the left,
    /// and that column's spawn point refills it.
    /// </summary>
    public IEnumerator UpdateColUnderPlayable(int x, int y)
    {
        if (x < 0 || x > levelData.rows - 1 || y < 0 || y > levelData.cols - 1 || colsInUpdate.Contains(y)) yield break;
        colsInUpdate.Add(y);
        List<PieceController> spawnedPieces = new List<PieceController>();

        List<PieceController> piecesToMove = new List<PieceController>();
        // Three waypoints: [0] is the side cell diagonally above the gap, [1] the entry cell below
        // the unplayable tile, and [2] the current deepest target. checkpointsXY holds each one's
        // (row, column).
        Vector3[] checkpoints = new Vector3[3];
        int[,] checkpointsXY = new int[3, 2];

        List<int> xValuesOfEmptyTilesDown = new List<int>();
        List<PieceController> pcsToMove = new List<PieceController>();

        for (int i = x; i >= 0; i--)
        {
            if (!levelGrid.tiles[i, y].IsPlayable)
            {
                break;
            }

            PieceController pc = GetPieceOnPosition(i, y);
            if (!levelGrid.tiles[i, y].IsUnderUnplayable)
            {
                xValuesOfEmptyTilesDown.Add(i);
            }
            if (pc != null)
            {
                pcsToMove.Add(pc);
            }
        }

        for (int i = 0; i < pcsToMove.Count; i++)
        {
            if (!pcsToMove[i].IsMoving)
            {
                if (i >= xValuesOfEmptyTilesDown.Count)
                {
                    break;
                }

                float time = fillTime * (xValuesOfEmptyTilesDown[i] - pcsToMove[i].CurrentX);
                if (time == 0) time = fillTime;

                pcsToMove[i].Move(GetWorldPosition(xValuesOfEmptyTilesDown[i], y), time, false, true);
                pcsToMove[i].CurrentX = xValuesOfEmptyTilesDown[i];
                pcsToMove[i].CurrentY = y;
            }
        }

        // Sideways feeding starts only after everything has settled, no spawn is running and no
        // UpdateCol is in progress.
        yield return new WaitUntil(() => GetNumberOfMovingPieces() == 0 && !spawning && colsInUpdateCol.Count == 0);

        // The scan starts above the pieces that just settled.
        for (int i = x - pcsToMove.Count; i >= 0; i--)
        {
            int piecesToSpawn = 0;
            int indOfFirstSpawnP = 0;

            // Looks for the first empty playable cell flagged IsUnderUnplayable. If it cannot be
            // filled, the entry point moves down to the next fillable row.
            if (GetPieceOnPosition(i, y) == null && levelGrid.tiles[i, y].IsPlayable && levelGrid.tiles[i, y].IsUnderUnplayable)
            {
                if (levelGrid.tiles[i, y].CanBeFilled)
                {
                    checkpoints[1] = GetWorldPosition(i, y);
                    checkpointsXY[1, 0] = i;
                    checkpointsXY[1, 1] = y;
                }
                else
                {
                    do
                    {
                        i++;

                        if (i < levelData.rows)
                        {
                            if (levelGrid.tiles[i, y].CanBeFilled)
                            {
                                checkpoints[1] = GetWorldPosition(i, y);
                                checkpointsXY[1, 0] = i;
                                checkpointsXY[1, 1] = y;
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    } while (i < levelData.rows);
                }

                // Empty fillable rows from the bottom up to the entry give piecesToSpawn, and the
                // deepest target is entry + piecesToSpawn - 1. An entry at row 4 with rows 4 to 6
                // empty gives targets 6, 5 and 4 in that order.
                for (int j = levelData.rows - 1; j >= i; j--)
                {
                    if (GetPieceOnPosition(j, y) == null && levelGrid.tiles[j, y].IsPlayable && levelGrid.tiles[j, y].CanBeFilled)
                    {
                        piecesToSpawn++;
                    }
                }

                checkpoints[2] = GetWorldPosition(i + piecesToSpawn - 1, y);
                checkpointsXY[2, 0] = i + piecesToSpawn - 1;
                checkpointsXY[2, 1] = y;

                indOfFirstSpawnP = piecesToSpawn;


                // The right neighbour is used when its diagonal cell holds a piece and can be
                // filled. Its pieces are collected upward to its spawn point, caged ones skipped,
                // and the same number of new pieces is spawned above it.
                if (GetPieceOnPosition(i - 1, y + 1) != null && levelGrid.tiles[i - 1, y + 1].CanBeFilled)
                {
                    checkpoints[0] = GetWorldPosition(i - 1, y + 1);
                    checkpointsXY[0, 0] = i - 1;
                    checkpointsXY[0, 1] = y + 1;
                    int d = i;
                    do
                    {
                        d--;
                        PieceController pc = GetPieceOnPosition(d, y + 1);
                        piecesToMove.Add(pc);
                        if (GetTile(d, y + 1).cage.GetIsSpecial())
                        {
                            piecesToMove.Remove(pc);
                        }
                    } while (levelGrid.tiles[d, y + 1].IsPlayable && !levelGrid.tiles[d, y + 1].IsSpawnPoint);

                    // Replacement pieces for the side column are created unmoved above its spawn
                    // point, one per gap row.
                    spawnedPieces = SpawnPiecesOnStartWithOutMove(indOfFirstSpawnP, GetXValueOfSpawnpoint(y + 1), y + 1, -1);
                }
                else if (GetPieceOnPosition(i - 1, y - 1) != null)
                {
                    checkpoints[0] = GetWorldPosition(i - 1, y - 1);
                    checkpointsXY[0, 0] = i - 1;
                    checkpointsXY[0, 1] = y - 1;
                    int d = i;
                    do
                    {
                        d--;
                        PieceController pc = GetPieceOnPosition(d, y - 1);
                        piecesToMove.Add(pc);
                        if (GetTile(d, y - 1).cage.GetIsSpecial() || !GetTile(d, y - 1).CanBeFilled)
                        {
                            piecesToMove.Remove(pc);
                        }
                    } while (levelGrid.tiles[d, y - 1].IsPlayable && !levelGrid.tiles[d, y - 1].IsSpawnPoint);


                    spawnedPieces = SpawnPiecesOnStartWithOutMove(indOfFirstSpawnP, GetXValueOfSpawnpoint(y - 1), y - 1, -1);

                }

                List<PieceController> pi = new List<PieceController>();

                for (int j = 0; j < piecesToMove.Count; j++)
                {
                    if (piecesToMove[j] != null)
                    {
                        pi.Add(piecesToMove[j]);
                    }
                }

                for (int j = 0; j < spawnedPieces.Count; j++)
                {
                    pi.Add(spawnedPieces[j]);
                }

                // The first indOfFirstSpawnP pieces of the combined list (side-column pieces
                // first, then spawned ones) travel three legs: to the diagonal cell at fillTime
                // per row, into the entry cell in one fillTime, and down to their target. Each
                // following target is one row higher.
                for (int j = 0; j < pi.Count; j++)
                {
                    if (j < indOfFirstSpawnP)
                    {
                        float[] times = new float[3];
                        times[0] = fillTime * (checkpointsXY[0, 0] - pi[j].CurrentX);
                        times[1] = fillTime;
                        times[2] = fillTime * (checkpointsXY[2, 0] - checkpointsXY[1, 0]);

                        pi[j].MoveToMoreDestinations(checkpoints, times, false, true);

                        RemovePieceInfoToArray(pi[j].CurrentY, pi[j]);

                        pi[j].CurrentX = checkpointsXY[2, 0];
                        pi[j].CurrentY = checkpointsXY[2, 1];

                        SetPieceInfoToArray(pi[j].CurrentY, pi[j]);

                        checkpointsXY[2, 0]--;
                        checkpoints[2] = GetWorldPosition(checkpointsXY[2, 0], checkpointsXY[2, 1]);
                    }
                }

                // The remaining pieces refill the side column, from the diagonal cell upward, each
                // taking fillTime * indOfFirstSpawnP.
                for (int j = indOfFirstSpawnP; j < pi.Count; j++)
                {
                    pi[j].Move(checkpoints[0], fillTime * (indOfFirstSpawnP), false, true);

                    pi[j].CurrentX = checkpointsXY[0, 0];
                    pi[j].CurrentY = checkpointsXY[0, 1];

                    checkpointsXY[0, 0]--;
                    checkpoints[0] = GetWorldPosition(checkpointsXY[0, 0], checkpointsXY[0, 1]);
                }
                // Only the first qualifying gap is handled per run; wasUpdatingCols then lets
                // later passes handle others.
                break;
            }
        }

        colsInUpdate.Remove(y);
        wasUpdatingCols = true;

    }

    // CONVERT TILES

    private void DestroyPieces(bool updateAfterDestroy = false, int size = 1, bool destroySpecialToo = false)
    {
        // Destroys every piece except droppers; without destroySpecialToo, only pieces with
        // specType NONE go. The inverted flag is passed on as DestroyPiece's third argument.
        for (int xP = 0; xP < levelData.rows; xP++)
        {
            for (int yP = 0; yP < levelData.cols; yP++)
            {
                PieceController pc = GetPieceOnPosition(xP, yP);
                if (pc != null)
                {
                    if (destroySpecialToo || pc.specType == PieceController.SpecialType.NONE)
                    {
                        if (pc.specType != PieceController.SpecialType.DROPPER)
                            pc.DestroyPiece(size, false, !destroySpecialToo, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Row blast across row x, adding one to combos. Pieces whose specType lies below COLORBOMB in
    /// the enum are destroyed. Each tile in the row loses one slime, else cage, else stone layer.
    /// Boxes, cakes and pots are hit on the tiles directly above and below, or on the row tile
    /// itself when IsSpecialTile.
    /// </summary>
    public void DestroyPiecesInRow(int x, int size = 1)
    {
        List<PieceController> pieces = new List<PieceController>();
        List<TileInfo> tileInfos = new List<TileInfo>();
        List<TileInfo> tileInfos2 = new List<TileInfo>();
        combos++;

        for (int y = 0; y < levelData.cols; y++)
        {
            PieceController pc = GetPieceOnPosition(x, y);
            if (pc != null && pc.specType < PieceController.SpecialType.COLORBOMB) pieces.Add(GetPieceOnPosition(x, y));

            tileInfos.Add(levelGrid.tiles[x, y]);
            if (!levelGrid.tiles[x, y].IsSpecialTile())
            {
                if (x != levelData.rows - 1) tileInfos2.Add(levelGrid.tiles[x + 1, y]);
                if (x != 0) tileInfos2.Add(levelGrid.tiles[x - 1, y]);
            }
            else
            {
                tileInfos2.Add(levelGrid.tiles[x, y]);
            }

            if (size > 1)
            {
                // With size above 1, pieces from the neighbouring rows are added without the
                // specType filter; null entries at the edges are skipped later.
                pieces.Add(GetPieceOnPosition(x + 1, y));
                pieces.Add(GetPieceOnPosition(x - 1, y));

                if (x != levelData.rows - 1) tileInfos.Add(levelGrid.tiles[x + 1, y]);
                if (x != 0) tileInfos.Add(levelGrid.tiles[x - 1, y]);

            }
        }

        foreach (PieceController pc in pieces)
        {
            if (pc != null)
            {
                pc.DestroyPiece(1, true, true, true);
            }

        }

        // Inner layers are hit in priority order, at most one per tile: slime first, then cage,
        // then stone.
        foreach (TileInfo ti in tileInfos)
        {
            if (ti.slime.GetIsSpecial())
            {
                ti.slime.SetState(ti, ti.slime.GetState() - 1);
            }
            else if (ti.cage.GetIsSpecial())
            {
                ti.cage.SetState(ti, ti.cage.GetState() - 1);
            }
            else if (ti.stone.GetIsSpecial())
            {
                ti.stone.SetState(ti, ti.stone.GetState() - 1);
            }
        }

        // Outer blockers are hit in the order box, cake, pot; a pot has no layers and instead
        // counts one off the pot goal and plays its animation.
        foreach (TileInfo ti in tileInfos2)
        {
            if (ti.box.GetIsSpecial())
            {
                ti.box.SetState(ti, ti.box.GetState() - 1);
            }
            else if (ti.cake.GetIsSpecial())
            {
                ti.cake.SetState(ti, ti.cake.GetState() - 1);
            }
            else if (ti.pot.GetIsSpecial())
            {
                SubtractPotGoal();
                PlaySoundOfPot(ti);
            }
        }
    }

    /// <summary>
    /// Column counterpart of DestroyPiecesInRow: the left and right neighbours take the place of
    /// above and below, and size above 1 widens the blast to the neighbouring columns.
    /// </summary>
    public void DestroyPiecesInCol(int y, int size = 1)
    {
        List<PieceController> pieces = new List<PieceController>();
        List<TileInfo> tileInfos = new List<TileInfo>();
        List<TileInfo> tileInfos2 = new List<TileInfo>();
        combos++;

        for (int x = 0; x < levelData.rows; x++)
        {
            PieceController pc = GetPieceOnPosition(x, y);
            if (pc != null && pc.specType < PieceController.SpecialType.COLORBOMB) pieces.Add(GetPieceOnPosition(x, y));

            tileInfos.Add(levelGrid.tiles[x, y]);
            if (!levelGrid.tiles[x, y].IsSpecialTile())
            {
                if (y != levelData.cols - 1) tileInfos2.Add(levelGrid.tiles[x, y + 1]);
                if (y != 0) tileInfos2.Add(levelGrid.tiles[x, y - 1]);
            }
            else
            {
                tileInfos2.Add(levelGrid.tiles[x, y]);
            }

            if (size > 1)
            {
                pieces.Add(GetPieceOnPosition(x, y + 1));
                pieces.Add(GetPieceOnPosition(x, y - 1));

                if (y != levelData.cols - 1) tileInfos.Add(levelGrid.tiles[x, y + 1]);
                if (y != 0) tileInfos.Add(levelGrid.tiles[x, y - 1]);
            }
        }

        foreach (PieceController pc in pieces)
        {
            if (pc != null)
            {
                pc.DestroyPiece(1, true, true, true);
            }
        }

        foreach (TileInfo ti in tileInfos)
        {
            if (ti.slime.GetIsSpecial())
            {
                ti.slime.SetState(ti, ti.slime.GetState() - 1);
            }
            else if (ti.cage.GetIsSpecial())
            {
                ti.cage.SetState(ti, ti.cage.GetState() - 1);
            }
            else if (ti.stone.GetIsSpecial())
            {
                ti.stone.SetState(ti, ti.stone.GetState() - 1);
            }
        }

        foreach (TileInfo ti in tileInfos2)
        {
            if (ti.box.GetIsSpecial())
            {
                ti.box.SetState(ti, ti.box.GetState() - 1);
            }
            else if (ti.cake.GetIsSpecial())
            {
                ti.cake.SetState(ti, ti.cake.GetState() - 1);
            }
            else if (ti.pot.GetIsSpecial())
            {
                SubtractPotGoal();
                PlaySoundOfPot(ti);
            }
        }
    }

    /// <summary>
    /// Bomb blast over the 3x3 area around (x, y), or 5x5 when size &gt; 1. Covered tiles lose one
    /// inner layer, and every tile orthogonally next to a covered tile, covered ones included,
    /// takes one box, cake or pot hit, at most once each. A 3x3 blast in open board reaches 21
    /// tiles: the 5x5 square minus its corners.
    /// </summary>
    public void DestroyPiecesInArea(int x, int y, int size = 1)
    {
        List<PieceController> pieces = new List<PieceController>();
        List<TileInfo> tileInfos = new List<TileInfo>();
        List<TileInfo> tileInfos2 = new List<TileInfo>();
        combos++;

        if (size > 1)
        {
            for (int i = -2; i < 3; i++)
            {
                for (int j = -2; j < 3; j++)
                {

                    PieceController pc = GetPieceOnPosition(x + i, y + j);
                    if (pc != null && pc.specType < PieceController.SpecialType.COLORBOMB) pieces.Add(GetPieceOnPosition(x + i, y + j));
                    if (x + i >= 0 && x + i < levelData.rows && y + j >= 0 && y + j < levelData.cols) tileInfos.Add(levelGrid.tiles[x + i, y + j]);
                }

            }
        }
        else
        {
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    
                    PieceController pc = GetPieceOnPosition(x + i, y + j);
                    if (pc != null && pc.specType < PieceController.SpecialType.COLORBOMB) pieces.Add(GetPieceOnPosition(x + i, y + j));
                    if(x + i >= 0 && x + i < levelData.rows && y + j >= 0 && y + j < levelData.cols) tileInfos.Add(levelGrid.tiles[x + i, y + j]);
                }

            }
        }

        foreach (PieceController pc in pieces)
        {
            if (pc != null)
            {
                pc.DestroyPiece(1, true, true, true);
            }
        }

        foreach (TileInfo ti in tileInfos)
        {
            // The Contains checks keep a tile from being hit twice when it borders several covered
            // tiles.
            if (ti.X > 0 && !tileInfos2.Contains(levelGrid.tiles[ti.X - 1, ti.Y])) tileInfos2.Add(levelGrid.tiles[ti.X - 1, ti.Y]);
            if (ti.X < levelData.rows - 1 && !tileInfos2.Contains(levelGrid.tiles[ti.X + 1, ti.Y])) tileInfos2.Add(levelGrid.tiles[ti.X + 1, ti.Y]);
            if (ti.Y > 0 && !tileInfos2.Contains(levelGrid.tiles[ti.X, ti.Y - 1])) tileInfos2.Add(levelGrid.tiles[ti.X, ti.Y - 1]);
            if (ti.Y < levelData.cols - 1 && !tileInfos2.Contains(levelGrid.tiles[ti.X, ti.Y + 1])) tileInfos2.Add(levelGrid.tiles[ti.X, ti.Y + 1]);

            if (ti.slime.GetIsSpecial())
            {
                ti.slime.SetState(ti, ti.slime.GetState() - 1);
            }
            else if (ti.cage.GetIsSpecial())
            {
                ti.cage.SetState(ti, ti.cage.GetState() - 1);
            }
            else if (ti.stone.GetIsSpecial())
            {
                ti.stone.SetState(ti, ti.stone.GetState() - 1);
            }
        }

        foreach (TileInfo ti in tileInfos2)
        {
            if (ti.box.GetIsSpecial())
            {
                ti.box.SetState(ti, ti.box.GetState() - 1);
            }
            else if (ti.cake.GetIsSpecial())
            {
                ti.cake.SetState(ti, ti.cake.GetState() - 1);
            }
            else if (ti.pot.GetIsSpecial())
            {
                SubtractPotGoal();
                PlaySoundOfPot(ti);
            }
        }
    }

    // TILE LOGIC

    private void SetUnderUnPlayableTile(TileInfo[,] tiles)
    {

        // Marks each playable, non-spawn cell directly below an unplayable cell as
        // IsUnderUnplayable, and sets CanTakeFromLeft or CanTakeFromRight when the cells beside
        // the unplayable one are playable. Any spawn point that carries the flag has it cleared.
        for (int x = 0; x < tiles.GetLength(0); x++)
        {
            for (int y = 0; y < tiles.GetLength(1); y++)
            {
                if (!tiles[x, y].IsPlayable && x < levelData.rows - 1)
                {
                    if (tiles[x + 1, y].IsPlayable && !tiles[x + 1, y].IsSpawnPoint)
                    {
                        tiles[x + 1, y].IsUnderUnplayable = true;
                        if (y > 0)
                        {
                            if (tiles[x, y - 1].IsPlayable) tiles[x + 1, y].CanTakeFromLeft = true;
                        }
                        if (y + 1 < levelData.cols)
                        {
                            if (tiles[x, y + 1].IsPlayable) tiles[x + 1, y].CanTakeFromRight = true;
                        }

                        tiles[x + 1, y].UpdateTakenFrom();
                    }
                }
                if(tiles[x, y].IsSpawnPoint && tiles[x, y].IsUnderUnplayable)
                {
                    tiles[x, y].IsUnderUnplayable = false;
                }
            }
           
        }
    }

    /// <summary>
    /// For each column, finds the lowest spawn point while scanning upward and flags every cell
    /// above it IsSpawnerUnder.
    /// </summary>
    private void SetIsSpawnerUnderOnTiles(TileInfo[,] tiles)
    {
        for (int y = 0; y < tiles.GetLength(1); y++)
        {
            bool spawnPointFound = false;
            for (int x = tiles.GetLength(0) - 1; x >= 0; x--)
            {
                if(!spawnPointFound && tiles[x,y].IsSpawnPoint)
                {
                    spawnPointFound = true;
                }
                else if(spawnPointFound)
                {
                    tiles[x, y].IsSpawnerUnder = true;
                }
            }
        }
    }

    /// <summary>
    /// A fillability rule for cells under unplayable ones: such a cell is fillable unless both side
    /// neighbours are unplayable or themselves under unplayable cells. At the board edge, only the
    /// side that exists decides. Each fillable result raises wasUpdatingCols.
    /// </summary>
    private void SetCanBeFilledTile(TileInfo[,] tiles)
    {
        for (int x = 0; x < tiles.GetLength(0); x++)
        {
            for (int y = 0; y < tiles.GetLength(1); y++)
            {
                if (tiles[x, y].IsPlayable && tiles[x, y].IsUnderUnplayable)
                {
                    TileInfo leftTile = GetTile(x, y - 1);
                    TileInfo rightTile = GetTile(x, y + 1);

                    if (leftTile != null && rightTile != null)
                    {
                        if ((leftTile.IsUnderUnplayable || !leftTile.IsPlayable) && (rightTile.IsUnderUnplayable || !rightTile.IsPlayable))
                            tiles[x, y].CanBeFilled = false;
                        else
                        {
                            tiles[x, y].CanBeFilled = true;
                            wasUpdatingCols = true;
                        }
                    }
                    else if(leftTile != null && rightTile == null)
                    {
                        rightTile = GetTile(x - 1, y + 1);

                        if (rightTile == null)
                        {
                            if (leftTile.IsUnderUnplayable || !leftTile.IsPlayable)
                            {
                                tiles[x, y].CanBeFilled = false;
                            }
                            else
                            {
                                tiles[x, y].CanBeFilled = true;
                                wasUpdatingCols = true;
                            }
                        }
                        else
                        {

                            if ((leftTile.IsUnderUnplayable || !leftTile.IsPlayable) && (!rightTile.IsPlayable || !rightTile.CanBeFilled))
                                tiles[x, y].CanBeFilled = false;
                            else
                            {
                                tiles[x, y].CanBeFilled = true;
                                wasUpdatingCols = true;
                            }
                        }
                    }
                    else if(rightTile != null && leftTile == null)
                    {
                        leftTile = GetTile(x - 1, y - 1);
                        if (leftTile == null)
                        {

                            if ((rightTile.IsUnderUnplayable || !rightTile.IsPlayable))
                            {
                                tiles[x, y].CanBeFilled = false;
                            }
                            else
                            {
                                tiles[x, y].CanBeFilled = true;
                                wasUpdatingCols = true;
                            }
                        }
                        else
                        {

                            if ((rightTile.IsUnderUnplayable || !rightTile.IsPlayable) && (!leftTile.IsPlayable || !leftTile.CanBeFilled))
                                tiles[x, y].CanBeFilled = false;
                            else
                            {
                                tiles[x, y].CanBeFilled = true;
                                wasUpdatingCols = true;
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Top-down pass starting at row 1. A playable spawn point is always fillable. Other playable
    /// cells, and unplayable spawn points, are fillable when at least one of the up to three cells
    /// above (diagonal left, straight, diagonal right) is playable and fillable; all other cells
    /// are not. Handling rows top to bottom lets fillability flow down, and row 0 keeps its earlier
    /// values.
    /// </summary>
    private void CanBeTileFilled(TileInfo[,] tiles)
    {
        for (int x = 1; x < tiles.GetLength(0); x++)
        {
            for (int y = 0; y < tiles.GetLength(1); y++)
            {
                if (tiles[x, y].IsSpawnPoint && tiles[x, y].IsPlayable)
                {
                    tiles[x, y].CanBeFilled = true;
                }
                else if ((!tiles[x, y].IsSpawnPoint && tiles[x, y].IsPlayable)  || (tiles[x, y].IsSpawnPoint && !tiles[x, y].IsPlayable))
                {
                    if (y > 0 && y < tiles.GetLength(1) - 1)
                    {
                        if ((!tiles[x - 1, y - 1].IsPlayable || !tiles[x - 1, y - 1].CanBeFilled) && (!tiles[x - 1, y].IsPlayable || !tiles[x - 1, y].CanBeFilled) && (!tiles[x - 1, y + 1].IsPlayable || !tiles[x - 1, y + 1].CanBeFilled))
                            tiles[x, y].CanBeFilled = false;
                        else
                            tiles[x, y].CanBeFilled = true;
                    }
                    else if (y == 0)
                    {
                        if ((!tiles[x - 1, y].IsPlayable || !tiles[x - 1, y].CanBeFilled) && (!tiles[x - 1, y + 1].IsPlayable || !tiles[x - 1, y + 1].CanBeFilled))
                            tiles[x, y].CanBeFilled = false;
                        else
                            tiles[x, y].CanBeFilled = true;

                    }
                    else if (y == tiles.GetLength(1) - 1)
                    {
                        if ((!tiles[x - 1, y].IsPlayable || !tiles[x - 1, y].CanBeFilled) && (!tiles[x - 1, y - 1].IsPlayable || !tiles[x - 1, y - 1].CanBeFilled))
                            tiles[x, y].CanBeFilled = false;
                        else
                            tiles[x, y].CanBeFilled = true;
                    }
                }
                else
                {
                    tiles[x, y].CanBeFilled = false;
                }
            }
        }
    }

    /// <summary>
    /// Counts as one moving piece for the given time, covering short animations that do not set
    /// IsMoving.
    /// </summary>
    public IEnumerator SetMovingPiecesAfter(float time)
    {
        movingPieces++;
        yield return new WaitForSeconds(time);
        movingPieces--;
    }

    /// <summary>
    /// A dropper resting on any IsTheLowestTile cell is removed and counted against the dropper
    /// goal.
    /// </summary>
    public void LookForDropper()
    {
        for (int i = 0; i < levelData.rows; i++)
        {
            for (int j = 0; j < levelData.cols; j++)
            {
                if (levelGrid.tiles[i, j].IsTheLowestTile)
                {
                    PieceController pc = GetPieceOnPosition(i, j);
                    if (pc != null)
                    {
                        if (pc.specType == PieceController.SpecialType.DROPPER)
                        {
                            pc.DestroyDropper();
                            SubtractDropperGoal();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once the board has settled (no movement, no empty fillable cell), asks MC.isMatch(true).
    /// When it reports true, UpdateCol runs for each column in turn, each waiting for pending
    /// destroys.
    /// </summary>
    private IEnumerator FindOutMatchesAfterUpdating(bool wait = true)
    {
        if (wait) yield return new WaitUntil(() => GetNumberOfMovingPieces() == 0 && GetNumberOfEmptyTiles() == 0);

        if (MC.isMatch(true))
        {
            for (int i = 0; i < levelData.cols; i++)
            {
                updateCol = UpdateCol(GetXValueOfEmptyTile(i), i, true);
                yield return updateCol;
            }
        }
    }

    // CHECKNING FUNCS

    private IEnumerator FindOutIfThereIsAnyMatch(bool wait = true)
    {

        // Once settled and not shuffling, looks for a possible move. If one is found, it is
        // highlighted and matchFinder is cleared, so swaps are allowed again. If none is found,
        // the "NoMoreMovesKey" text shows (only when wait is false), and after 0.65 s a vase
        // shuffle starts unless the first round is still on; matchFinder stays set, so swaps wait
        // until Update replaces it.
        yield return new WaitUntil(() => GetNumberOfMovingPieces() == 0 && GetNumberOfEmptyTiles() == 0);
        yield return new WaitUntil(() => !shuffling);

        PieceController pc = MC.isAnyMatch();

        wasMatched = false;
        if (pc == null)
        {
            Debug.Log("No more moves!");
            if (!wait)
            {
                GameObject text = Instantiate(textOnScreenPrefab, new Vector3(0, 0, 0), Quaternion.identity, textOnScreenTopParent);
                text.transform.SetParent(textOnScreenTopParent);
                text.transform.GetChild(0).GetComponent<GetLocation>().SetTextByID("NoMoreMovesKey");
            }
            yield return new WaitForSeconds(0.65f);
            if (!firstRound) StartCoroutine(ShufflePieces());

        }
        else
        {
            if (showingJewel != null && showingJewel != pc)
            {
                showingJewel.ShowPiece(false);
            }
            pc.ShowPiece(true);
            showingJewel = pc;
            matchFinder = null;
        }
    }
    /// <summary>
    /// Highlights the piece after 7.5 s if it still exists; Unity's null check also catches
    /// destroyed objects.
    /// </summary>
    private IEnumerator ShowPiece(PieceController pc)
    {
        yield return new WaitForSeconds(7.5f);
        if(pc != null)
        {
            pc.ShowPiece(true);
            showingJewel = pc;
        }
    }
    /// <summary>
    /// Appends without a duplicate check. A piece added twice leaves two entries, and
    /// GetPieceOnPosition returns the first one whose CurrentX matches.
    /// </summary>
    public void SetPieceInfoToArray(int y, PieceController pi)
    {
        piecesGrid[y].piecesInCol.Add(pi);
    }
    /// <summary>
    /// Removal always marks the board dirty, so every swap or merge leads Update into its refresh
    /// pass.
    /// </summary>
    public void RemovePieceInfoToArray(int y, PieceController pi)
    {
        if (piecesGrid[y].piecesInCol.Contains(pi))
        {
            piecesGrid[y].piecesInCol.Remove(pi);
        }
        wasUpdatingCols = true;
    }

    /// <summary>
    /// Applies booster types 0, 1 and 2 to the tile at (x, y). Type 0 hits every tile carrying the
    /// same blocker as this one, type 1 takes 1 layer from this tile, and type 2 takes 3.
    /// GetNumberOfEmptyTiles is called afterwards for its side effect of starting refills.
    /// </summary>
    public void UseSpecialOnTileIfSelected(int x, int y)
    {
        if (!((selectedPower != null && selectedPower.type == 0) || (selectedPower != null && selectedPower.type == 1) || (selectedPower != null && selectedPower.type == 2)))
            return;

        TileInfo ti = GetTile(x, y);
        if (ti != null)
        {
            if (selectedPower.type == 0)
            {
                FindAndDestroySpecialStateFromTiles(ti);
                selectedPower.UsePower();
                selectedPower.Select();
                GetNumberOfEmptyTiles();
            }
            else if (selectedPower.type == 1)
            {
                FindAndDestroySpecialStateFromTile(ti, 1);
                selectedPower.UsePower();
                selectedPower.Select();
                GetNumberOfEmptyTiles();
            }
            else
            {
                FindAndDestroySpecialStateFromTile(ti, 3);
                selectedPower.UsePower();
                selectedPower.Select();
                GetNumberOfEmptyTiles();
            }
        }
    }
    /// <summary>
    /// Pointer-down on cell (x, y). With no booster, or the swap booster, it records the drag
    /// start; otherwise it applies the selected booster at once, unless pieces are moving or a
    /// shuffle is running. Boosters skip droppers, and all except type 3 also skip colour bombs.
    /// </summary>
    public void SetBeginPositionDrag(int x, int y)
    {
        if (selectedPower == null || selectedPower.type == 6)
        {
            SetEndPositionDrag(-1, -1);
            drag.startX = x;
            drag.startY = y;
        }
        else
        {
            if (GetNumberOfMovingPieces() != 0 || shuffling) return;

            PieceController pc = null;
            switch (selectedPower.type)
            {
                // Type 0 on a caged cell hits every cage on the board; on other cells it destroys
                // every piece of the tapped colour and hits the blockers next to them.
                case 0:

                    pc = GetPieceOnPosition(x, y);

                    if (pc != null)
                    {
                        if (pc.specType != PieceController.SpecialType.DROPPER && pc.specType != PieceController.SpecialType.COLORBOMB)
                        {
                            if (GetTile(x, y).cage.GetIsSpecial()) FindAndDestroySpecialStateFromTiles(GetTile(x, y));
                            else
                            {
                                List<PieceController> pcs = GetPiecesByColor(pc);
                                foreach (PieceController pcInList in pcs)
                                {
                                    pcInList.DestroyPiece(1, true, true, true);
                                }

                                if (showingJewel != null) showingJewel.ShowPiece(false);

                                LookAtSpecialNearMatch(pcs.ToArray());
                            }
                            selectedPower.UsePower();
                            selectedPower.Select();
                        }
                    }
                    break;

                case 1:

                    pc = GetPieceOnPosition(x, y);
                    if (pc != null)
                    {
                        if (pc.specType != PieceController.SpecialType.DROPPER && pc.specType != PieceController.SpecialType.COLORBOMB)
                        {
                            if (GetTile(x, y).cage.GetIsSpecial())
                            {
                                FindAndDestroySpecialStateFromTile(GetTile(x, y), 1);
                                selectedPower.UsePower();
                                selectedPower.Select();
                            }
                            else
                            {
                                pc.DestroyPiece(1, true, true, true);
                                if (showingJewel != null) showingJewel.ShowPiece(false);
                                LookAtSpecialNearMatch(pc);
                                selectedPower.UsePower();
                                selectedPower.Select();
                                GetNumberOfEmptyTiles();
                            }
                        }
                    }
                    break;

                case 2:

                    pc = GetPieceOnPosition(x, y);
                    if (pc != null)
                    {
                        if (pc.specType != PieceController.SpecialType.DROPPER && pc.specType != PieceController.SpecialType.COLORBOMB)
                        {
                            if (GetTile(x, y).cage.GetIsSpecial())
                            {
                                FindAndDestroySpecialStateFromTile(GetTile(x, y), 3);
                                selectedPower.UsePower();
                                selectedPower.Select();
                            }
                            else
                            {
                                pc.DestroyPiece(1, true, true, true);
                                if (showingJewel != null) showingJewel.ShowPiece(false);
                                LookAtSpecialNearMatch(pc);
                                selectedPower.UsePower();
                                selectedPower.Select();
                                GetNumberOfEmptyTiles();
                            }
                        }
                    }
                    break;

                case 3:

                    pc = GetPieceOnPosition(x, y);
                    if (pc != null)
                    {
                        if (pc.specType != PieceController.SpecialType.DROPPER)
                        {
                            // Type 3 clears the tapped row with DestroyPiecesInRow at its default
                            // size.
                            DestroyPiecesInRow(x);
                            if (showingJewel != null) showingJewel.ShowPiece(false);
                            selectedPower.UsePower();
                            selectedPower.Select();
                            GetNumberOfEmptyTiles();
                        }
                    }
                    break;

                case 4:
                    
                    pc = GetPieceOnPosition(x, y);
                    if (pc != null)
                    {
                        if (!(GetTile(x, y).cage.GetIsSpecial()) && pc.specType != PieceController.SpecialType.DROPPER && pc.specType != PieceController.SpecialType.COLORBOMB)
                        {
                            // Type 4 turns the piece into special value 4. dontDrag makes the drag
                            // check that follows this tap fail once.
                            dontDrag = true;
                            if (showingJewel != null) showingJewel.ShowPiece(false);
                            pc.ChangeSpecialType(4, false, true);
                            selectedPower.UsePower();
                            selectedPower.Select();
                            GetNumberOfEmptyTiles();
                        }
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// Clamps the end to at most one step from the start on each axis; start (2,3) with the pointer
    /// at (6,3) gives an end of (3,3). A diagonal pointer moves both axes, and isDragCorrect then
    /// rejects the drag.
    /// </summary>
    public void SetEndPositionDrag(int x, int y)
    {
        if (drag.startX > x)
        {
            drag.endX = drag.startX - 1;
        }
        else if (drag.startX < x)
        {
            drag.endX = drag.startX + 1;
        }
        else
        {
            drag.endX = drag.startX;
        }
        if (drag.startY > y)
        {
            drag.endY = drag.startY - 1;
        }
        else if (drag.startY < y)
        {
            drag.endY = drag.startY + 1;
        }
        else
        {
            drag.endY = drag.startY;
        }
    }

    /// <summary>
    /// Motion weight: one per moving piece, five per piece flagged MustEnd that is not moving, plus
    /// running timers. When everything is zero and no fillable cell is empty, it also clears the
    /// refill enumerator references and every dontDestroy flag; WaitUntil predicates call it every
    /// frame.
    /// </summary>
    public int GetNumberOfMovingPieces()
    {
        int number = 0;
        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                PieceController pc = GetPieceOnPosition(x, y);
                if (pc != null && pc.IsMoving)
                {
                    number++;
                }else if (pc != null && pc.MustEnd)
                {
                    number += 5;
                }
            }
        }
        if (number + movingPieces == 0 && GetColumnOfEmptyTile().Length == 0)
        {
            updateCol = null;
            updateCol2 = null;
            SetPiecesToCanBeDestroyed();
        }
        return number + movingPieces;
    }

    public void SetPiecesToCanBeDestroyed()
    {
        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                PieceController pc = GetPieceOnPosition(x, y);
                if (pc != null && pc.dontDestroy)
                {
                    pc.dontDestroy = false;
                }
            }
        }
    }

    /// <summary>
    /// Counts pieces flagged MustEnd plus running timers; UpdateCol waits for this to reach 0
    /// before pieces fall.
    /// </summary>
    public int GetNumberOfPiecesToDestroy()
    {
        int number = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                PieceController pc = GetPieceOnPosition(x, y);
                if (pc != null && pc.MustEnd)
                {
                    number++;
                }
            }
        }

        return number + movingPieces;
    }

    /// <summary>
    /// Counts empty playable fillable cells and, if there are any, starts a new UpdateCol for each
    /// such column. Every call while gaps remain, including each WaitUntil check, can start another
    /// round.
    /// </summary>
    private int GetNumberOfEmptyTiles()
    {
        int number = 0;
        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (levelGrid.tiles[x, y].IsPlayable && levelGrid.tiles[x, y].CanBeFilled && GetPieceOnPosition(x, y) == null)
                {
                    number++;
                }
            }
        }

        int[] cols = new int[0];
        if (number > 0)
        {
            cols = GetColumnOfEmptyTile();
            foreach (var col in cols)
            {
                updateCol = UpdateCol(GetXValueOfEmptyTile(col), col);
                StartCoroutine(updateCol);
            }
        }
        return number;
    }
    /// <summary>
    /// Lists each column that has an empty fillable cell once, in the order first met scanning row
    /// by row.
    /// </summary>
    private int[] GetColumnOfEmptyTile()
    {

        List<int> ys = new List<int>();

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {

                if (levelGrid.tiles[x, y].IsPlayable && levelGrid.tiles[x, y].CanBeFilled && GetPieceOnPosition(x, y) == null && !ys.Contains(y))
                {
                    ys.Add(y);
                }
            }
        }

        return ys.ToArray();
    }

    /// <summary>
    /// Returns the lowest (largest) row in column y that is playable, fillable and empty, or -1.
    /// </summary>
    public int GetXValueOfEmptyTile(int y)
    {
        for (int i = levelData.rows - 1; i >= 0; i--)
        {
            TileInfo tile = GetTile(i, y);
            if (tile != null)
            {
                if (tile.IsPlayable && tile.CanBeFilled && GetPieceOnPosition(i, y) == null)
                {
                    return i;
                }
            }
        }

        return -1;
    }
    /// <summary>
    /// Scans column y from the bottom up to and including its first spawn point. In each run
    /// between unplayable cells it keeps the lowest empty fillable row and lists it when an
    /// unplayable cell ends the run; the last run reached goes to index 0, possibly as -1. With 8
    /// rows, row 4 unplayable, gaps at 6 and 2 and the spawn point at 0, the result is [2, 6].
    /// </summary>
    private List<int> GetXValueOfEmptyTiles(int y)
    {
        List<int> xes = new List<int>();
        int lowestTile = -1;

        for (int i = levelData.rows - 1; i >= 0; i--)
        {
            TileInfo tile = GetTile(i, y);
            if (tile != null)
            {
                if (tile.IsPlayable && tile.CanBeFilled && GetPieceOnPosition(i, y) == null && i > lowestTile)
                {
                    lowestTile = i;
                }
                if (!tile.IsPlayable && lowestTile != -1)
                {
                    xes.Add(lowestTile);
                    lowestTile = -1;
                }
            }
            if(tile.IsSpawnPoint)
            {
                break;
            }
        }
        xes.Insert(0,lowestTile);
        return xes;
    }

    /// <summary>
    /// Returns the topmost playable spawn point row in column y, or -1 if the column has none.
    /// </summary>
    public int GetXValueOfSpawnpoint(int y)
    {
        for (int i = 0; i < levelData.rows; i++)
        {
            TileInfo tile = GetTile(i, y);
            if (tile != null)
            {
                if (tile.IsPlayable && tile.IsSpawnPoint)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    public int GetPlayAbleTilesInCol(int y)
    {
        int tiles = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            if (levelGrid.tiles[x, y].IsPlayable)
            {
                tiles++;
            }
        }

        return tiles;
    }

    public int GetPlayAbleTiles()
    {
        int tiles = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (levelGrid.tiles[x, y].IsPlayable)
                {
                    tiles++;
                }
            }
        }

        return tiles;
    }

    /// <summary>
    /// Collects every piece of the same type except colour bombs, including pc itself unless it is
    /// one; droppers of a matching type are included.
    /// </summary>
    private List<PieceController> GetPiecesByColor(PieceController pc)
    {
        List<PieceController> pcS = new List<PieceController>();

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                PieceController pc2 = GetPieceOnPosition(x, y);
                if (pc2 != null)
                {
                    if (pc2.type == pc.type && pc2.specType != PieceController.SpecialType.COLORBOMB)
                    {
                        pcS.Add(pc2);
                    }
                }
            }
        }

        return pcS;
    }

    /// <summary>
    /// Out-of-range coordinates give null, so callers may probe neighbours past the edge. Otherwise
    /// it runs a linear search over the column list.
    /// </summary>
    public PieceController GetPieceOnPosition(int x, int y)
    {
        if (x < 0 || y < 0 || x > levelData.rows - 1 || y > levelData.cols - 1) return null;
        foreach (PieceController pc in piecesGrid[y].piecesInCol)
        {
            if (pc.CurrentX == x)
                return pc;
        }

        return null;
    }
    public TileInfo GetTile(int x, int y)
    {
        if (x < 0 || y < 0 || x > levelData.rows - 1 || y > levelData.cols - 1) return null;
        return levelGrid.tiles[x, y];
    }
    /// <summary>
    /// Returns the goalValue of the first goal whose goalIndex[0] is 3, which Update loads as the
    /// move count; -1 if no such goal exists.
    /// </summary>
    public int GetMoves()
    {
        foreach (LevelDataJson.Goal goal in levelData.goals)
        {
            if (goal.goalIndex[0] == 3)
            {
                return goal.goalValue;
            }
        }
        return -1;
    }
    /// <summary>
    /// Creates a UI entry for every goal whose goalIndex[0] is below 3, with goalValue as its
    /// counter. goalObjects and goalCompleted grow together, so index i matches in both. Scale uses
    /// the total goal count, move goal included: fewer than three gives 0.8, otherwise 0.6.
    /// </summary>
    private void GetGoals()
    {
        LevelDataJson.Goal[] levelGoals = levelData.goals;
        int count = 0;
        for (int i = 0; i < levelGoals.Length; i++)
        {
            if (levelGoals[i].goalIndex[0] < 3)
            {
                GameObject goalPrefab = Instantiate(goals.goalPrefab, Vector3.zero, Quaternion.identity, goals.goalsParent);
                goalPrefab.name = "goal_" + count;
                goalPrefab.transform.SetParent(goals.goalsParent);
                GoalData gd = goalPrefab.GetComponent<GoalData>();
                gd.Index = levelGoals[i].goalValue;
                gd.Type = levelGoals[i].goalIndex;
                // A goal of Type {0, 1} widens every later random colour roll (see
                // SetTileStartPiece).
                if (gd.Type[1] == 1 && gd.Type[0] == 0) greenGoal = true;
                goals.goalObjects.Add(gd);
                goals.goalCompleted.Add(false);
                count++;
            }
        }
        if(levelGoals.Length < 3)
        {
            goals.goalsParent.localScale = new Vector3(0.8f, 0.8f, 1);
        }
        else
        {
            goals.goalsParent.localScale = new Vector3(0.6f, 0.6f, 1);
        }
    }

    /// <summary>
    /// Gives the player's boosters for this level to the child slots in order and hides any slots
    /// left over.
    /// </summary>
    private void GetPowers()
    {
        SaveData.Power[] powersInLevel = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetPowersInLevel().ToArray();
        for (int i = 0; i < powers.childCount; i++)
        {
            if (i < powersInLevel.Length)
            {
                powers.GetChild(i).GetComponent<PowerInGame>().type = powersInLevel[i].type;
                powers.GetChild(i).GetComponent<PowerInGame>().index = powersInLevel[i].index;
                // OnValidate is called by hand so the slot refreshes after its type and index
                // change at runtime.
                powers.GetChild(i).GetComponent<PowerInGame>().OnValidate();
            }
            else
            {
                powers.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Recounts tiles with slime and writes the count into the first goal of Type {1, 1}. The cake
    /// ({1, 6}) and stone ({1, 4}) counters follow the same pattern.
    /// </summary>
    public int CountSlimeOnBoard()
    {
        int slimeCount = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (levelGrid.tiles[x, y].slime.GetIsSpecial()) slimeCount++;
            }
        }

        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];
            if (gi.Type[0] == 1 && gi.Type[1] == 1)
            {
                gi.Index = slimeCount;
                break;
            }
        }
        return slimeCount;
    }
    public int CountCakeOnBoard()
    {
        int cakeCount = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (levelGrid.tiles[x, y].cake.GetIsSpecial()) cakeCount++;
            }
        }

        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];
            if (gi.Type[0] == 1 && gi.Type[1] == 6)
            {
                gi.Index = cakeCount;
                break;
            }
        }
        return cakeCount;
    }
    /// <summary>
    /// Cages are counted without updating a goal; the spawn methods add this count to
    /// GetPlayAbleTiles to get their cap on pieces.
    /// </summary>
    public int CountCageOnBoard()
    {
        int cageCount = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (levelGrid.tiles[x, y].cage.GetIsSpecial()) cageCount++;
            }
        }
        return cageCount;
    }
    public int CountStoneOnBoard()
    {
        int stoneCount = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (levelGrid.tiles[x, y].stone.GetIsSpecial()) stoneCount++;
            }
        }

        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];

            if (gi.Type[0] == 1 && gi.Type[1] == 4)
            {
                gi.Index = stoneCount;
                break;
            }
        }
        return stoneCount;
    }
    /// <summary>
    /// For each goal with Type[0] 2, it sets the dropper queue. If 2 minus the droppers on board
    /// exceeds the goal's remaining count, that count is queued; otherwise, if the board count
    /// differs from the remaining count, 2 minus the board count is queued; otherwise nothing.
    /// Remaining 1 with none on board queues 1, remaining 5 with none queues 2, and remaining 3
    /// with 2 on board queues 0.
    /// </summary>
    public void CountDroppersOnBoard()
    {
        int droppersCount = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                PieceController pc = GetPieceOnPosition(x, y);
                if (pc != null)
                {
                    if (pc.specType == PieceController.SpecialType.DROPPER)
                    {
                        droppersCount++;
                    }
                }
            }
        }

        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];

            if (gi.Type[0] == 2)
            {
                if (2 - droppersCount > gi.Index)
                {
                    hasToSpawnDropper = (gi.Index);
                }
                else if(droppersCount != gi.Index)
                {
                    hasToSpawnDropper = 2 - droppersCount;
                }
                else
                {
                    hasToSpawnDropper = 0;
                }
            }
        }
    }

    /// <summary>
    /// Decrements only the first dropper goal that is still above 0; the jewel and pot variants
    /// below do the same for their kinds.
    /// </summary>
    public void SubtractDropperGoal()
    {
        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];

            if (gi.Type[0] == 2 && gi.Index > 0)
            {
                gi.Index--;
                break;
            }
        }
    }

    /// <summary>
    /// Jewel goals match when Type[0] is 0 and Type[1] equals the given goalIndex.
    /// </summary>
    public void SubtractJewelGoal(int goalIndex)
    {
        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];

            if (gi.Type[0] == 0 && gi.Type[1] == goalIndex && gi.Index > 0)
            {
                gi.Index--;
                break;
            }
        }

    }

    public void SubtractPotGoal()
    {
        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];

            if (gi.Type[0] == 1 && gi.Type[1] == 5 && gi.Index > 0)
            {
                gi.Index--;
                break;
            }
        }

    }

    /// <summary>
    /// A cell counts as free only when no registered piece reports that row in that column.
    /// </summary>
    public bool CanBeMoveToTheTile(int x, int y)
    {
        if (GetPieceOnPosition(x, y) == null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays the pot's fall animation with its parts and clip.
    /// </summary>
    public void PlaySoundOfPot(TileInfo tile)
    {
        tile.PlayFallAnimation(tile.pot.parts, false, tile.pot.clip);
    }
    /// <summary>
    /// For booster type 0 on a blocker. The tapped tile's outermost blocker, checked in the order
    /// cage, box, stone, pot, cake, picks the kind, and every tile on the board with that kind
    /// loses one layer. Each pot counts one off the pot goal.
    /// </summary>
    public void FindAndDestroySpecialStateFromTiles(TileInfo ti)
    {
        if (ti.cage.GetIsSpecial())
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                for (int y = 0; y < levelData.cols; y++)
                {
                    TileInfo tI = levelGrid.tiles[x, y];
                    if (tI.cage.GetIsSpecial())
                    {
                        tI.cage.SetState(tI, tI.cage.GetState() - 1);
                    }
                }
            }
        }
        else if (ti.box.GetIsSpecial())
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                for (int y = 0; y < levelData.cols; y++)
                {
                    TileInfo tI = levelGrid.tiles[x, y];
                    if (tI.box.GetIsSpecial())
                    {
                        tI.box.SetState(tI, tI.box.GetState() - 1);
                    }
                }
            }
        }
        else if (ti.stone.GetIsSpecial())
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                for (int y = 0; y < levelData.cols; y++)
                {
                    TileInfo tI = levelGrid.tiles[x, y];
                    if (tI.stone.GetIsSpecial())
                    {
                        tI.stone.SetState(tI, tI.stone.GetState() - 1);
                    }
                }
            }
        }
        else if (ti.pot.GetIsSpecial())
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                for (int y = 0; y < levelData.cols; y++)
                {
                    TileInfo tI = levelGrid.tiles[x, y];
                    if (tI.pot.GetIsSpecial())
                    {
                        SubtractPotGoal();
                        PlaySoundOfPot(tI);
                    }
                }
            }
        }
        else if (ti.cake.GetIsSpecial())
        {
            for (int x = 0; x < levelData.rows; x++)
            {
                for (int y = 0; y < levelData.cols; y++)
                {
                    TileInfo tI = levelGrid.tiles[x, y];
                    if (tI.cake.GetIsSpecial())
                    {
                        tI.cake.SetState(tI, tI.cake.GetState() - 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes stateToRemove layers from this tile's first blocker in the same order. A pot ignores
    /// the amount and counts one off its goal.
    /// </summary>
    public void FindAndDestroySpecialStateFromTile(TileInfo ti, int stateToRemove)
    {
        if(showingJewel != null) showingJewel.ShowPiece(false);
        if (ti.cage.GetIsSpecial()) ti.cage.SetState(ti, ti.cage.GetState() - stateToRemove);
        else if (ti.box.GetIsSpecial()) ti.box.SetState(ti, ti.box.GetState() - stateToRemove);
        else if (ti.stone.GetIsSpecial()) ti.stone.SetState(ti, ti.stone.GetState() - stateToRemove);
        else if (ti.pot.GetIsSpecial())
        {
            SubtractPotGoal();
            PlaySoundOfPot(ti);
        }
        else if (ti.cake.GetIsSpecial()) ti.cake.SetState(ti, ti.cake.GetState() - stateToRemove);
    }

    // WIN AND LOSE

    private IEnumerator AreGoalsCompleted()
    {
        // Runs after the board settles. A goal counts as met when Type[0] is 4, when Type[0] is 3
        // and moves is not negative, or when its counter is 0. All met gives the win screen after
        // 0.5 s; otherwise, with moves at 0, the sad animation plays and the lose flow follows
        // after 1.5 s. finalScreenWasSet prevents repeats, since this coroutine starts on every
        // refresh.
        int goalsCompleted = 0;

        yield return new WaitUntil(() => GetNumberOfMovingPieces() == 0 && GetNumberOfEmptyTiles() == 0);

        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            GoalData gi = goals.goalObjects[i];

            if (gi.Type[0] == 4 || (gi.Type[0] == 3 && moves >= 0))
            {
                goalsCompleted++;
                goals.goalCompleted[i] = true;
            }
            else if (gi.Index == 0)
            {
                goalsCompleted++;
                goals.goalCompleted[i] = true;
            }
        }
        bool haveWon = goals.goalObjects.Count == goalsCompleted;

        if (!finalScreenWasSet)
        {
            if (!haveWon && moves == 0)
            {
                vampireAnimation.AnimationState.SetAnimation(0, vampireAnimationSad, true);
                StartCoroutine(SetScreenAfter(1.5f));
                finalScreenWasSet = true;
            }
            else if (haveWon)
            {
                StartCoroutine(SetScreenAfter(0.5f, true));
                finalScreenWasSet = true;
            }
        }
    }

    /// <summary>
    /// Every tile orthogonally next to any piece in pcs takes one box, cake or pot hit, at most
    /// once each. A horizontal three-match in open board touches 11 tiles: 3 above, 3 below, 1 at
    /// each end, and the 3 matched tiles themselves, since each borders another.
    /// </summary>
    public void LookAtSpecialNearMatch(PieceController[] pcs)
    {
        List<TileInfo> tileInfos = new List<TileInfo>();

        foreach (PieceController pc in pcs)
        {
            if (pc.CurrentX != levelData.rows - 1 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX + 1, pc.CurrentY])) tileInfos.Add(levelGrid.tiles[pc.CurrentX + 1, pc.CurrentY]);
            if (pc.CurrentX != 0 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX - 1, pc.CurrentY])) tileInfos.Add(levelGrid.tiles[pc.CurrentX - 1, pc.CurrentY]);
            if (pc.CurrentY != levelData.cols - 1 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX, pc.CurrentY + 1])) tileInfos.Add(levelGrid.tiles[pc.CurrentX, pc.CurrentY + 1]);
            if (pc.CurrentY != 0 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX, pc.CurrentY - 1])) tileInfos.Add(levelGrid.tiles[pc.CurrentX, pc.CurrentY - 1]);
        }

        foreach (TileInfo ti in tileInfos)
        {
            if (ti.box.GetIsSpecial())
            {
                ti.box.SetState(ti, ti.box.GetState() - 1);
            }
            else if (ti.cake.GetIsSpecial())
            {
                ti.cake.SetState(ti, ti.cake.GetState() - 1);
            }
            else if (ti.pot.GetIsSpecial())
            {
                SubtractPotGoal();
                PlaySoundOfPot(ti);
            }
        }
    }
    /// <summary>
    /// Single-piece form: up to four tiles next to the piece take one outer-blocker hit each.
    /// </summary>
    private void LookAtSpecialNearMatch(PieceController pc)
    {
        List<TileInfo> tileInfos = new List<TileInfo>();

        if (pc.CurrentX != levelData.rows - 1 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX + 1, pc.CurrentY])) tileInfos.Add(levelGrid.tiles[pc.CurrentX + 1, pc.CurrentY]);
        if (pc.CurrentX != 0 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX - 1, pc.CurrentY])) tileInfos.Add(levelGrid.tiles[pc.CurrentX - 1, pc.CurrentY]);
        if (pc.CurrentY != levelData.cols - 1 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX, pc.CurrentY + 1])) tileInfos.Add(levelGrid.tiles[pc.CurrentX, pc.CurrentY + 1]);
        if (pc.CurrentY != 0 && !tileInfos.Contains(levelGrid.tiles[pc.CurrentX, pc.CurrentY - 1])) tileInfos.Add(levelGrid.tiles[pc.CurrentX, pc.CurrentY - 1]);

        foreach (TileInfo ti in tileInfos)
        {
            if (ti.box.GetIsSpecial())
            {
                ti.box.SetState(ti, ti.box.GetState() - 1);
            }
            else if (ti.cake.GetIsSpecial())
            {
                ti.cake.SetState(ti, ti.cake.GetState() - 1);
            }
            else if (ti.pot.GetIsSpecial())
            {
                SubtractPotGoal();
                PlaySoundOfPot(ti);
            }
        }
    }

    /// <summary>
    /// Finds the bounding box of cells carrying any level data, then scales and offsets the grid.
    /// The row span, maxX - minX + 1, drives the vertical offset; the column span, maxY - minY + 1,
    /// together with the empty columns on each side, drives the horizontal one. Data in rows 1 to 7
    /// and columns 0 to 6 gives 7 rows and 7 columns.
    /// </summary>
    private void CenterGrid()
    {
        int minX = 10;
        int maxX = -1;
        int minY = 10;
        int maxY = -1;
        int diffX = 0;
        int diffStartY = 0;
        int diffEndY = 0;
        int sizeY = 0;

        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (IsTilePlayAble(x, y))
                {
                    if (x < minX) minX = x;
                    if (y < minY) minY = y;
                    if (x > maxX) maxX = x;
                    if (y > maxY) maxY = y;
                }
            }
        }

        for (int n = minX; n <= maxX; n++)
        {
            diffX++;
        }
        gridSizeX = diffX;
        for (int n = minY; n <= maxY; n++)
        {
            sizeY++;
        }

        diffStartY = minY;
        diffEndY = levelData.cols - maxY - 1;


        float size = ResizeGrid(diffX, sizeY);

        CenterGridX(diffX, size);
        CenterGridY(sizeY, diffStartY, diffEndY);
    }

    /// <summary>
    /// Sets localPosition.y from a table chosen by the exact scale value and indexed by row count -
    /// 5, with counts below 5 treated as 5; scale 1.4 with 6 rows reads XforUse1_3[1]. A scale
    /// missing from the list leaves setX at 0.
    /// </summary>
    private void CenterGridX(int gridSizeX, float size)
    {
        int[] XforUse2 = new int[] { -300, -370, -270, -270, -240, -240 };
        int[] XforUse1_5 = new int[] { -320, -370, -320, -270, -240 };
        int[] XforUse1_4 = new int[] { -370, -370, -350, -270 };
        int[] XforUse1_3 = new int[] { -370, -370, -320 };
        int[] XforUse1 = new int[] { -470 };


        int setX = 0;


        if (gridSizeX < 5)
        {
            gridSizeX = 5;
        }

        if (size == 1)
        {
            setX = XforUse2[gridSizeX - 5];
        }
        else if (size == 1.1f)
        {
            setX = XforUse1_5[gridSizeX - 5];
        }
        else if (size == 1.3f)
        {
            setX = XforUse1_4[gridSizeX - 5];
        }
        else if (size == 1.4f)
        {
            setX = XforUse1_3[gridSizeX - 5];
        }
        else if (size == 1.8f)
        {
            setX = XforUse1[gridSizeX - 5];
        }

        transform.localPosition = new Vector3(transform.localPosition.x, setX, transform.localPosition.z);
    }

    /// <summary>
    /// Shifts localPosition.x by column layout; diff is the full column count. Symmetric empty
    /// margins with an even count shift by -65. Uneven margins shift by -145 per extra empty column
    /// on the left, adjusted by -65 or +65 by parity. 8 columns with data in columns 1 to 7 give
    /// width 7, margins 1 and 0, an even total and an odd width, so the shift is -145.
    /// </summary>
    private void CenterGridY(int gridSizeY, int diffStart, int diffEnd)
    {
        int diff = gridSizeY + diffStart + diffEnd;
        if (diff % 2 == 0 && diffStart == diffEnd)
        {
            transform.localPosition = new Vector3(transform.localPosition.x - 65, transform.localPosition.y, transform.localPosition.z);
        }
        else if (diffStart != diffEnd)
        {
            if (diff % 2 == 0)
            {
                if (gridSizeY % 2 == 0)
                {
                    transform.localPosition = new Vector3(transform.localPosition.x - 65 + -145 * (diffStart - diffEnd), transform.localPosition.y, transform.localPosition.z);
                }
                else
                {
                    transform.localPosition = new Vector3(transform.localPosition.x + -145 * (diffStart - diffEnd), transform.localPosition.y, transform.localPosition.z);
                }
            }
            else
            {
                if (gridSizeY % 2 == 0)
                {
                    transform.localPosition = new Vector3(transform.localPosition.x + 65 + -145 * (diffStart - diffEnd), transform.localPosition.y, transform.localPosition.z);
                }
                else
                {
                    transform.localPosition = new Vector3(transform.localPosition.x + 65 + -145 * (diffStart - diffEnd), transform.localPosition.y, transform.localPosition.z);
                }
            }
        }
    }

    /// <summary>
    /// Picks a uniform scale from the larger dimension; rows win only when strictly larger. The
    /// value is read at index size - 5 and capped at the last entry above 10: 7 rows and 6 columns
    /// give XforUse2[2] = 1.4. The value is returned so CenterGridX can compare it exactly.
    /// </summary>
    private float ResizeGrid(int maxX, int maxY)
    {
        float[] XforUse2 = new float[] { 1.8f, 1.4f, 1.4f, 1.3f, 1.1f, 1f };
        float[] XforUse1_5 = new float[] { 1.8f, 1.4f, 1.3f, 1.1f, 1f, 1f };
        float sizeToUse = 0;

        if (maxX > maxY)
        {
            if (maxX > 10)
            {
                sizeToUse = XforUse2[XforUse2.Length - 1];
            }
            else
            {
                sizeToUse = XforUse2[maxX - 5];
            }
        }
        else
        {
            if (maxY > 10)
            {
                sizeToUse = XforUse1_5[XforUse1_5.Length - 1];
            }
            else
            {
                sizeToUse = XforUse1_5[maxY - 5];
            }
        }

        transform.localScale = new Vector3(sizeToUse, sizeToUse, transform.localScale.z);
        return sizeToUse;
    }

    /// <summary>
    /// Returns a copy of the struct, but its tiles field refers to the same live array.
    /// </summary>
    public LevelGrid GetLevelGrid() { return levelGrid; }

    /// <summary>
    /// Row x maps to the vertical axis and column y to the horizontal, with cell (3,3) at the
    /// origin. With tileSize 128 and gap 0, cell (0,0) sits at (-384, 384) and cell (6,6) at (384,
    /// -384).
    /// </summary>
    public Vector2 GetWorldPosition(int x, int y)
    {
         
        return new Vector2(GetWorldPositionY(y), GetWorldPositionX(x));
    }
    public float GetWorldPositionX(int x)
    {
        return tileSize * (3 - x) + gap * (3 - x);
    }
    public float GetWorldPositionY(int y)
    {
        return -(tileSize * (3 - y) + gap * (3 - y));
    }

    /// <summary>
    /// Waits until nothing moves, no column refill runs and no gap remains, then waits the given
    /// delay. A win resets the lose streak, records missions and the highest cleared level, shows
    /// the prize and unlocks the next level. A loss scales the prize, copies goal states to the
    /// lose panel, and shows the extra-moves offer instead if moves were not yet bought and coins
    /// are at least 150.
    /// </summary>
    public IEnumerator SetScreenAfter(float time, bool wasWin = false)
    {
        yield return new WaitUntil(() => GetNumberOfMovingPieces() == 0 && colsInUpdate.Count == 0 && colsInUpdateCol.Count == 0 && GetNumberOfEmptyTiles() == 0);
        yield return new WaitForSeconds(time);

        SaveData sD = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        int prize = sD.coins.currentLevelPrize;

        if (wasWin)
        {

            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoseStreak = 0;
            GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().Pause();
            AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            aS.PlayOneShot(finalPanelClips[0], aS.volume);
            winScreen.SetActive(true);
            sD.SetMissionTarget((int)Mission.TypeOfMission.Clear, (int)Mission.SubTypeOfMission.Level, 1); 
            SetCollectedJewelsToMission();

            if (sD.lastSuccesLevel < levelData.levelNumber)
            {
                sD.lastSuccesLevel = levelData.levelNumber;
            }

            winScreen.GetComponent<FinalPanel>().SetValues(prize);

            sD.UnlockNextLevelByLevel(levelData.levelNumber + 1);

        }
        else
        {
            // The loss prize is the level prize times mainValueReducerOnLose, rounded; 100 with
            // 0.5 gives 50.
            prize = Mathf.RoundToInt(prize * sD.coins.mainValueReducerOnLose);
            loseScreen.GetComponent<FinalPanel>().RemoveGoals();
            for (int i = 0; i < goals.goalObjects.Count; i++)
            {
                loseScreen.GetComponent<FinalPanel>().SetGoal(goals.goalCompleted[i], goals.goalObjects[i].Type);
            }
            if (!movesAdded && sD.coins.Value >= 150)
            {
                moreMovesScreen.SetActive(true);
            }
            else
            {
                GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().Pause();
                AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                aS.PlayOneShot(finalPanelClips[1], aS.volume);
                loseScreen.SetActive(true);
                loseScreen.GetComponent<FinalPanel>().SetValues(prize);
                GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoseStreak++;
                SetCollectedJewelsToMission();
            }
        }

    }

    /// <summary>
    /// Reports one collect-mission target per piece type, using that type's count in
    /// collectedJewels.
    /// </summary>
    public void SetCollectedJewelsToMission()
    {
        SaveData sD = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        for (int i = 0; i < collectedJewels.Length; i++)
        {
            sD.SetMissionTarget((int)Mission.TypeOfMission.Collect, i, collectedJewels[i]);
        }
    }

    /// <summary>
    /// The lose flow without the extra-moves offer: the same steps as the loss path in
    /// SetScreenAfter, run at once.
    /// </summary>
    public void SetLoseScreen()
    {
        SaveData sD = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();

        int prize = Mathf.RoundToInt(sD.coins.currentLevelPrize * sD.coins.mainValueReducerOnLose);
        loseScreen.GetComponent<FinalPanel>().RemoveGoals();
        for (int i = 0; i < goals.goalObjects.Count; i++)
        {
            loseScreen.GetComponent<FinalPanel>().SetGoal(goals.goalCompleted[i], goals.goalObjects[i].Type);
        }
        GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().Pause();
        AudioSource aS = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        aS.PlayOneShot(finalPanelClips[1], aS.volume);
        loseScreen.SetActive(true);
        loseScreen.GetComponent<FinalPanel>().SetValues(prize);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoseStreak++;
        SetCollectedJewelsToMission();
    }

    /// <summary>
    /// Switches off the highlight on every piece and forgets the current hint.
    /// </summary>
    private void SetAllpiecesNotShowing()
    {
        for (int x = 0; x < levelData.rows; x++)
        {
            for (int y = 0; y < levelData.cols; y++)
            {
                if (GetPieceOnPosition(x, y) != null)
                {

                GetPieceOnPosition(x, y).ShowPiece(false);
                }
            }
        }
        showingJewel = null;
    }

    /// <summary>
    /// Data-level check used by CenterGrid. A cell counts if playableTiles is non-zero or any piece
    /// or blocker layer is set, whatever the TileInfo flags say.
    /// </summary>
    private bool IsTilePlayAble(int x, int y)
    {
        if (levelData.playableTiles[x, y] != 0)
        {
            return true;
        }else if(levelData.tiles[x, y] != 0 || levelData.slime[x, y] != 0 || levelData.cage[x, y] != 0 || levelData.box[x, y] != 0 || levelData.stone[x, y] != 0 || levelData.pot[x, y] != 0 || levelData.cake[x, y] != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Lets other components add to the combo count that drives the on-screen combo texts.
    /// </summary>
    public void AddToCombo()
    {
        combos++;
    }

    /// <summary>
    /// Sets the move counter to 5 rather than adding to it, plays a wow clip, clears
    /// finalScreenWasSet so a later result can show, and sets movesAdded so the offer is not shown
    /// again.
    /// </summary>
    public void AddMoves()
    {
        Moves = 5;
        ShowWowAnimation();
        finalScreenWasSet = false;
        movesAdded = true;
    }

    /// <summary>
    /// Plays a random wow clip once; on completion the idle chain takes over.
    /// </summary>
    public void ShowWowAnimation()
    {
        if (showedWow) return;

        showedWow = true;
        vampireAnimation.AnimationState.SetAnimation(0, vampireAnimationWow[Random.Range(0, vampireAnimationWow.Length)], false).Complete += OnSpineAnimationComplete;
    }

    /// <summary>
    /// Chains idle clips: each completed entry starts a random idle clip without looping and
    /// subscribes again, so idle clips follow one another.
    /// </summary>
    public void OnSpineAnimationComplete(TrackEntry trackEntry)
    {
        if (showedWow)
        {
            showedWow = false;
        }
        trackEntry = vampireAnimation.AnimationState.SetAnimation(0, vampireAnimationIdle[Random.Range(0, vampireAnimationIdle.Length)], false);
        trackEntry.Complete += OnSpineAnimationComplete;
    }
    /// <summary>
    /// Plays the named clip once, then hands over to the idle chain.
    /// </summary>
    public void ShowSuprisedAnim()
    {
        vampireAnimation.AnimationState.SetAnimation(0, "usmev_neutralny_prekvapeny", false).Complete += OnSpineAnimationComplete;

    }

    /// <summary>
    /// Cells of one drag as (row, column); an end of -1 means no target yet.
    /// </summary>
    [Serializable]
    public struct Drag
    {
        public int startX;
        public int startY;
        public int endX;
        public int endY;

        public override string ToString()
        {
            return string.Format("startX: {0}, endX: {1}, startY: {2}, endY: {3}", startX, endX, startY, endY);
        }
    }
    /// <summary>
    /// Prefab and parent set in the Inspector, plus two lists filled by GetGoals; goalCompleted[i]
    /// belongs to goalObjects[i].
    /// </summary>
    [Serializable]
    public struct Goals
    {
        public GameObject goalPrefab;
        public Transform goalsParent;
        public List<GoalData> goalObjects;
        public List<bool> goalCompleted;
    }

    /// <summary>
    /// Serializable data shapes for a level description; they hold plain values and have no
    /// behaviour in this class.
    /// </summary>
    [Serializable]
    public struct GridData
    {
        public string name;
        public StartingState[] startingState;
        public int customDifficulty;
        public bool customLevelSettings;
        public bool noMoreInaccessibles;
        public bool enableCustomDifficulty;
    }
    [Serializable]
    public struct LevelSettings
    {
        public Triggers[] triggers;
    }
    [Serializable]
    public struct Triggers
    {

        public Conditions[] conditions;
        public int maxWinCons;
        public int minWinCons;
        public int consequence;
    }
    [Serializable]
    public struct Level
    {
        public GridData grid;
        public int difficulty;
        public LevelSettings levelSettings;

    }
    [Serializable]
    public struct Foreground
    {
        public int color;
        public int foreground;
    }
    [Serializable]
    public struct Background
    {
        public int layers;
        public int background;
    }
    [Serializable]
    public struct StartingState
    {
        public int x;
        public int y;
        public Background setBackground;
        public Foreground setForeground;
        public bool setSpawnPoint;
    }
    [Serializable]
    public struct Conditions
    {
        public string name;
        public bool alwaysUse;
        public int maxSetting;
        public int minSetting;
        public int conditionType;
    }
}
