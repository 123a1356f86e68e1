/*
 * Finds lines and shapes of pieces of one type on the grid held by the GridController on the same
 * GameObject. It either checks the cells around a single swap or scans the whole board, and it
 * reports or destroys what it finds. The drag checks and the board scans share the piecesInMatch,
 * colsToChange and isHorizontal fields, so a caller must read them right after the detector that
 * filled them. isMatch(Drag) and the destroying pass of isMatch(bool) test shapes in the order
 * five, L, T, four, three, so the largest shape is found first. Int-board variants run the same
 * tests on a plain int grid where 0 never matches, to remove starting runs and to check that a
 * move still exists. Start must run before any detector, since it reads the board size from the
 * current level.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchController : MonoBehaviour
{

    /// <summary>
    /// Grid component on this same GameObject; every piece and tile lookup goes through it, and so
    /// does every destroy, special-shape or combo call.
    /// </summary>
    GridController GC;

    /// <summary>
    /// Scratch buffer shared by all detectors. Each detector replaces it with a new array sized to
    /// its shape (5, 4 or 3) before filling it, so after a single hit it holds exactly the matched
    /// pieces. isMatch hands out this same array reference, not a copy.
    /// </summary>
    PieceController[] piecesInMatch = new PieceController[5];
    /// <summary>
    /// Used in find-all mode. For five, L, T and four shapes it is replaced on every hit, so it
    /// ends up holding only the last shape found. For three-runs it builds up every matched piece
    /// once, and isMatch(bool) destroys what it holds at the end.
    /// </summary>
    public List<PieceController> allPiecesInMatches = new List<PieceController>();
    /// <summary>
    /// Per-column count of pieces in the most recent single match, indexed by the Y or column
    /// coordinate. Five pieces stacked in one column give 5 at that index; five pieces along a row
    /// give 1 in each of five columns. A new array is made on every hit, so arrays returned earlier
    /// keep their values.
    /// </summary>
    int[] colsToChange;

    /// <summary>
    /// Board width and height, read once from the current level in Start; the board scans use them
    /// as loop bounds.
    /// </summary>
    int cols;
    int rows;

    int changePieceToType;

    /// <summary>
    /// Written by both isMatch4 overloads. isMatch(Drag) reads it right after the drag isMatch4
    /// call to choose between special code 2 (run along X) and 1 (run along Y).
    /// </summary>
    bool isHorizontal;

    /// <summary>
    /// Played through the AudioSource on the object tagged Sounds. The drag check plays it only for
    /// a plain three-match; the board pass plays it at most once per pass.
    /// </summary>
    [SerializeField]
    AudioClip matchClip;

    /// <summary>
    /// Per-column tally for a whole find-all pass. It is reset only at the start of the destroying
    /// branch of isMatch(bool) and grows with every shape found, so overlapping shapes stack up.
    /// For example, a vertical three-run (+3) and a horizontal three-run crossing its column (+1)
    /// leave 4.
    /// </summary>
    int[] allColsToChange;

    /// <summary>
    /// Result of isMatch(Drag): the matched pieces, the per-column counts and a special-type code.
    /// When nothing matched, both arrays are empty and the code is -1.
    /// </summary>
    public struct ToReturn
    {
        public PieceController[] piecesInMatch;
        public int[] colsToChange;
        /// <summary>
        /// Code of the special piece the match earns: 4 for five in a line, 3 for an L or T, 2 or 1
        /// for four in a line depending on its axis, 0 for a plain three, and -1 for no match.
        /// </summary>
        public int changePieceToType;
    }

    // Use this for initialization
    void Start()
    {
        // Every detector dereferences GC, so this component must sit on the same GameObject as the
        // grid.
        GC = GetComponent<GridController>();

        // Board size comes from the level data component on the object tagged Data; the lookup is
        // made once for each dimension.
        cols = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevel().cols;
        rows = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevel().rows;

        // Start-up buffers sized to the board width. Detectors replace colsToChange on each hit
        // and isMatch(bool) reallocates allColsToChange, so these first arrays only matter before
        // any check has run.
        colsToChange = new int[cols];

        allColsToChange = new int[cols];
    }

    /// <summary>
    /// Checks the cells around one swap for the largest shape, in the order five, L, T, four,
    /// three, and returns the first hit. Every detector overwrites piecesInMatch and colsToChange,
    /// so each result is packed right after its own detector returns true and before the next one
    /// runs. With switchStartEnd set, the checks centre on the cell the drag started from instead
    /// of the cell it ended on.
    /// </summary>
    public ToReturn isMatch(GridController.Drag dragData, bool switchStartEnd = false)
    {
        // Defaults mean no match: empty arrays and code -1, so callers can test the length or the
        // code without null checks.
        ToReturn returnValue;
        returnValue.piecesInMatch = new PieceController[0];
        returnValue.colsToChange = new int[0];
        returnValue.changePieceToType = -1;

        // Looked up on every call, even when nothing matches; only the three-match branch below
        // uses it.
        AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();

        // Check in a order from the biggest match patern to the smallest one
        if (isMatch5(dragData, switchStartEnd))
        {
            // The struct stores the field's array reference. The next detector call allocates a
            // new array before filling, so this returned result is not overwritten later.
            returnValue.piecesInMatch = piecesInMatch;
            returnValue.colsToChange = colsToChange;
            returnValue.changePieceToType = 4;

            return returnValue;
        }
        // L is tried before T. Both earn code 3, so the order only decides which pieces and column
        // counts come back when both shapes are present.
        if (isMatchL(dragData, switchStartEnd))
        {
            returnValue.piecesInMatch = piecesInMatch;
            returnValue.colsToChange = colsToChange;
            returnValue.changePieceToType = 3;

            return returnValue;
        }
        if (isMatchT(dragData, switchStartEnd))
        {
            returnValue.piecesInMatch = piecesInMatch;
            returnValue.colsToChange = colsToChange;
            returnValue.changePieceToType = 3;

            return returnValue;
        }
        if (isMatch4(dragData, switchStartEnd))
        {
            returnValue.piecesInMatch = piecesInMatch;
            returnValue.colsToChange = colsToChange;
            // isMatch4 has just set isHorizontal: a four along X gives code 2, a four along Y
            // gives code 1.
            if (isHorizontal)
            {
                returnValue.changePieceToType = 2;
            }
            else
            {
                returnValue.changePieceToType = 1;
            }

            return returnValue;
        }

        // Three is the last and smallest shape, reached only when no larger shape formed at this
        // end cell.
        if (isMatch3(dragData, switchStartEnd))
        {
            returnValue.piecesInMatch = piecesInMatch;
            returnValue.colsToChange = colsToChange;
            returnValue.changePieceToType = 0;

            // Only the plain three-match plays the clip here; the larger shapes above return
            // without sound.
            audio.PlayOneShot(matchClip, audio.volume);
            return returnValue;
        }
        // Reached only when all five detectors missed; returns the empty defaults and plays no
        // sound.
        return returnValue;

    }

    /// <summary>
    /// Find all matches on the board
    /// </summary>
    public bool isMatch(bool destroyAfterMatch)
    {
        // Scans the whole board. With destroyAfterMatch false, it breaks every three-run by
        // destroying one random piece per run and always returns false. With true, it runs the
        // find-all scans from five down to three, hands each large shape to the grid, destroys
        // every piece in a three-run, adds combo steps, and returns whether any piece was
        // destroyed.
        bool returnValue = false;
        if (!destroyAfterMatch)
        {
            // Records whether any run was broken, so the clip plays at most once for the whole
            // loop.
            bool matched = false;
            // isMatch3(false) stops at the first run it finds and leaves its three pieces in
            // piecesInMatch. Destroying one of them lets the next pass move on, so the loop ends
            // only when the scan finds no three-run.
            while (isMatch3(false))
            {
                matched = true;
                // Int Random.Range excludes the upper bound, so this picks index 0, 1 or 2 of the
                // three matched pieces.
                int random = Random.Range(0, piecesInMatch.Length);
                GC.SetTileStartPiece(piecesInMatch[random].CurrentX, piecesInMatch[random].CurrentY, -1, null);
                // Destroyed with false as the second argument, while the destroying pass below
                // passes true. This branch returns false however many pieces it removed.
                piecesInMatch[random].DestroyPiece(1, false, true, true);
            }
            AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            if (matched)
            {
                audio.PlayOneShot(matchClip, audio.volume);
            }
            return false;
        }

        // Start of a find-all pass. The column tally is reset only here, so it builds up across
        // all five shape scans that follow.
        allColsToChange = new int[cols];
        // The list is renewed before each scan and then passed to GC.LookAtSpecialNearMatch. For
        // the five, L, T and four scans it holds only the last shape found, because each hit
        // replaces the list after GC.MoveAndDestroyAllPiecesInMatch has already received the
        // shape.
        allPiecesInMatches = new List<PieceController>();
        isMatch5(true);
        GC.LookAtSpecialNearMatch(allPiecesInMatches.ToArray());
        allPiecesInMatches = new List<PieceController>();
        isMatchL(true);
        GC.LookAtSpecialNearMatch(allPiecesInMatches.ToArray());
        allPiecesInMatches = new List<PieceController>();
        isMatchT(true);
        GC.LookAtSpecialNearMatch(allPiecesInMatches.ToArray());
        allPiecesInMatches = new List<PieceController>();
        isMatch4(true);
        GC.LookAtSpecialNearMatch(allPiecesInMatches.ToArray());
        allPiecesInMatches = new List<PieceController>();
        // The three-run scan runs last and does not renew the list on each hit. Afterwards
        // allPiecesInMatches holds every piece of every three-run, each once, and that is the set
        // destroyed below.
        isMatch3(true);
        GC.LookAtSpecialNearMatch(allPiecesInMatches.ToArray());

        // The clip plays once for the pass, and only if the final three-run scan collected pieces.
        if (allPiecesInMatches.Count != 0)
        {
            AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            audio.PlayOneShot(matchClip, audio.volume);
        }

        foreach (PieceController piece in allPiecesInMatches)
        {
            // Any destroyed piece makes the result true; an empty list leaves it false.
            if (!returnValue)
            {
                returnValue = true;
            }

            piece.DestroyPiece(1, true, true, true);
        }

        // The division is integer division and happens before rounding, so there is one combo step
        // per full group of three. For example, 7 collected pieces give 7 / 3 = 2 steps, and 2
        // pieces give 0.
        for (int i = 0, destroyTimes = Mathf.RoundToInt(allPiecesInMatches.Count / 3); i < destroyTimes; ++i)
        {
            GC.AddToCombo();
        }

        return returnValue;
    }

    /// <summary>
    /// Removes every three-in-a-row from an int board. It finds the first run, swaps its first cell
    /// with a random other nonzero cell, and repeats until isMatch3Board finds none. The board
    /// array is changed in place and also returned.
    /// </summary>
    public int[,] isMatchBoard(int[,] board)
    {

        int[] piece = isMatch3Board(board);

        while (piece.Length != 0)
        {
            board = ChangePiecesOnBoard(piece, board);

            // The scan starts again from the beginning, because the swap may create a run
            // elsewhere, or leave this run intact when both cells held the same value.
            piece = isMatch3Board(board);
        }

        return board;
    }

    /// <summary>
    /// Swaps the value at piece (row, col) with a randomly chosen cell. It retries by recursion
    /// while the pick is that same cell or holds 0, so zero cells never move. Each retry adds a
    /// stack frame, and the search can only end if the board has some nonzero cell other than
    /// piece.
    /// </summary>
    int[,] ChangePiecesOnBoard(int[] piece, int[,] board)
    {
        // Int Random.Range excludes the upper bound, so these are valid indices for each dimension
        // of the array.
        int randomRow = Random.Range(0, board.GetLength(0));
        int randomCol = Random.Range(0, board.GetLength(1));

        // Picking the run's own first cell would swap it with itself and change nothing, so a new
        // cell is drawn.
        if ((randomRow == piece[0]) && (randomCol == piece[1]))
        {
            return ChangePiecesOnBoard(piece, board);
        }

        if (board[randomRow, randomCol] == 0)
        {
            return ChangePiecesOnBoard(piece, board);
        }

        // Swap through a temporary. For example, piece (0,0) holding 2 and pick (3,1) holding 5
        // leave 5 at (0,0) and 2 at (3,1).
        int nextPiece = board[piece[0], piece[1]];
        board[piece[0], piece[1]] = board[randomRow, randomCol];
        board[randomRow, randomCol] = nextPiece;

        return board;
    }

    /// <summary>
    /// Check if there is a match 5 after moving a piece
    /// </summary>
    bool isMatch5(GridController.Drag drag, bool changeStartWithEnd = false)
    {
        // Looks for five equal pieces in a straight line centred on the drag's end cell and
        // crossing the drag. A drag along Y tests X from endX-2 to endX+2 in column endY; a drag
        // along X tests Y from endY-2 to endY+2. Only drags of exactly one cell are tested. On a
        // hit, piecesInMatch holds the five pieces and colsToChange their count per column.
        GridController.Drag currentDrag = drag;
        // Swapping start and end makes every check below centre on the cell the drag started from
        // instead of the cell it ended on.
        if (changeStartWithEnd)
        {
            currentDrag.startX = drag.endX;
            currentDrag.startY = drag.endY;
            currentDrag.endX = drag.startX;
            currentDrag.endY = drag.startY;
        }

        // A new array on each call, so an array handed out earlier keeps its contents.
        piecesInMatch = new PieceController[5];

        // -------------------------
        // Check horizontal matches
        if (currentDrag.startX == currentDrag.endX)
        {
            // The drag must move exactly one step in Y; any other length falls through to false.
            if ((currentDrag.endY == currentDrag.startY - 1) || (currentDrag.endY == currentDrag.startY + 1))
            {
                // Slot 2 is the end cell, with two slots on each side of it along X, so centre
                // index 2 in MatchArray is the moved piece.
                piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
                piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
                piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);
                piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
                piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

                if (MatchArray(piecesInMatch, 2, 5, -1))
                {
                    colsToChange = new int[cols];
                    // All five pieces sit in column endY, so that column gets 5.
                    colsToChange[currentDrag.endY] = 5;

                    return true;
                }
            }
        }
        // -------------------------
        // Check vertical matches
        else if (currentDrag.startY == currentDrag.endY)
        {
            // A drag along X instead tests the line along Y through the end cell.
            if ((currentDrag.endX == currentDrag.startX - 1) || (currentDrag.endX == currentDrag.startX + 1))
            {
                piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
                piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
                piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
                piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

                if (MatchArray(piecesInMatch, 2, 5, -1))
                {
                    colsToChange = new int[cols];
                    // The line along Y spreads one piece over each of five columns, endY-2 to
                    // endY+2.
                    colsToChange[currentDrag.endY] = 1;
                    colsToChange[currentDrag.endY + 1] = 1;
                    colsToChange[currentDrag.endY + 2] = 1;
                    colsToChange[currentDrag.endY - 1] = 1;
                    colsToChange[currentDrag.endY - 2] = 1;

                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Check if there is a match L after moving a piece
    /// </summary>
    bool isMatchL(GridController.Drag drag, bool changeStartWithEnd = false)
    {
        // Looks for an L whose corner is the drag's end cell, with two cells along Y and two along
        // X from the corner. Each orientation is tried only for the drag directions whose arms
        // stay clear of the start cell, and between them the four blocks cover every such
        // orientation. The blocks are separate ifs, so a drag can try two orientations, and the
        // first complete L wins.
        GridController.Drag currentDrag = drag;
        if (changeStartWithEnd)
        {
            currentDrag.startX = drag.endX;
            currentDrag.startY = drag.endY;
            currentDrag.endX = drag.startX;
            currentDrag.endY = drag.startY;
        }

        piecesInMatch = new PieceController[5];

        // -------------------------
        // LEFT UP CORNER
        if ((currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY + 1) || (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX + 1))
        {
            // Slot 2 is the corner. Slots 1 and 0 form the arm toward +Y, and slots 3 and 4 form
            // the arm toward +X.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                // The corner's column endY holds the corner and the two X-arm cells, 3 pieces; the
                // Y arm puts one piece in each of the next two columns.
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY + 2] = 1;

                return true;
            }
        }
        // -------------------------
        // LEFT DOWN CORNER
        if ((currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY + 1) || (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX - 1))
        {
            // Same Y arm, with the X arm toward -X. Entered for a +Y drag or a -X drag.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY + 2] = 1;

                return true;
            }
        }
        // -------------------------
        // RIGHT UP CORNER
        if ((currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY - 1) || (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX + 1))
        {
            // Y arm toward -Y and X arm toward +X. Entered for a -Y drag or a +X drag.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY - 1] = 1;
                colsToChange[currentDrag.endY - 2] = 1;

                return true;
            }
        }
        // -------------------------
        // RIGHT DOWN CORNER
        if ((currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY - 1) || (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX - 1))
        {
            // Both arms toward negative offsets. Entered for a -Y drag or a -X drag.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY - 1] = 1;
                colsToChange[currentDrag.endY - 2] = 1;

                return true;
            }
        }
        // No L has its corner at this end cell.
        return false;

    }

    /// <summary>
    /// Check if there is a match T after moving a piece
    /// </summary>
    bool isMatchT(GridController.Drag drag, bool changeStartWithEnd = false)
    {
        // Looks for a T whose junction is the drag's end cell. A stem of two cells continues past
        // the end in the drag direction, and one cell sits on each side of the end across it. The
        // else-if chain maps each of the four drag directions to exactly one orientation, so at
        // most one T is tested per call. Exactly one of stem or bar lies along X, so the end's
        // column always gets 3.
        GridController.Drag currentDrag = drag;
        if (changeStartWithEnd)
        {
            currentDrag.startX = drag.endX;
            currentDrag.startY = drag.endY;
            currentDrag.endX = drag.startX;
            currentDrag.endY = drag.startY;
        }

        piecesInMatch = new PieceController[5];

        // -------------------------
        // T begin at up
        if (currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY + 1)
        {
            // Slot 2 is the junction. Slots 1 and 0 extend the stem past it toward +Y, and slots 3
            // and 4 form the bar along X.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY + 2] = 1;

                return true;
            }
        }
        // -------------------------
        // T begin at left
        else if (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX - 1)
        {
            // A -X drag: the stem runs toward -X inside column endY, and the bar crosses into
            // columns endY-1 and endY+1.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY - 1] = 1;

                return true;
            }
        }
        // -------------------------
        // T begin at right
        else if (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX + 1)
        {
            // A +X drag: the stem runs toward +X, with the same bar along Y.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY - 1] = 1;

                return true;
            }
        }
        // -------------------------
        // T begin at down
        else if (currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY - 1)
        {

            // A -Y drag: the stem runs toward -Y, and the bar lies along X in column endY.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[4] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 5, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                colsToChange[currentDrag.endY - 1] = 1;
                colsToChange[currentDrag.endY - 2] = 1;

                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// Check if there is a match 4 length after moving a piece
    /// </summary>
    bool isMatch4(GridController.Drag drag, bool changeStartWithEnd = false)
    {
        // Looks for four in a line through the end cell, crossing the drag. It tries the end as
        // the second cell, then as the third cell of the four. Runs along the drag direction are
        // not tested here. On a hit it sets isHorizontal for a run along X and fills colsToChange.
        GridController.Drag currentDrag = drag;
        if (changeStartWithEnd)
        {
            currentDrag.startX = drag.endX;
            currentDrag.startY = drag.endY;
            currentDrag.endX = drag.startX;
            currentDrag.endY = drag.startY;
        }

        // Four-slot buffer. isHorizontal is cleared first, so a miss or a hit along Y leaves it
        // false for isMatch.
        piecesInMatch = new PieceController[4];
        isHorizontal = false;

        // -------------------------
        // Check horizontal matches 4
        if ((currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY + 1) || (currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY - 1))
        {
            // End cell as the second of four along X, covering endX-1 to endX+2. Slot 2 holds the
            // end piece that MatchArray compares against.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 4, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 4;
                // A run along X sets isHorizontal, which isMatch turns into special code 2.
                isHorizontal = true;
                return true;
            }

            // The second try places the end as the third cell, covering endX-2 to endX+1.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);
            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);

            if (MatchArray(piecesInMatch, 2, 4, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 4;
                isHorizontal = true;
                return true;
            }
        }
        // -------------------------
        // Check vertical matches 4
        else if ((currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX + 1) || (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX - 1))
        {
            // A drag along X: four along Y covering endY-2 to endY+1, then endY-1 to endY+2 below.
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

            if (MatchArray(piecesInMatch, 2, 4, -1))
            {
                colsToChange = new int[cols];
                // A run along Y puts one piece in each of four columns.
                colsToChange[currentDrag.endY] = 1;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY - 2] = 1;
                colsToChange[currentDrag.endY - 1] = 1;
                return true;
            }

            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);
            piecesInMatch[3] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);

            if (MatchArray(piecesInMatch, 2, 4, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 1;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY + 2] = 1;
                colsToChange[currentDrag.endY - 1] = 1;
                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// Check if there is a match 3 after moving a piece
    /// </summary>
    bool isMatch3(GridController.Drag drag, bool changeStartWithEnd = false)
    {
        // Looks for three in a line through the end cell. Across the drag it tries the end as the
        // middle, first and last cell. Along the drag it tries only the two cells past the end,
        // away from the start. A run along X puts 3 in the end's column; a run along Y puts 1 in
        // each of three columns.
        GridController.Drag currentDrag = drag;
        if (changeStartWithEnd)
        {
            currentDrag.startX = drag.endX;
            currentDrag.startY = drag.endY;
            currentDrag.endX = drag.startX;
            currentDrag.endY = drag.startY;
        }

        // Three-slot buffer, so after a hit piecesInMatch.Length is 3.
        piecesInMatch = new PieceController[3];

        // -------------------------
        // Check horizontal matches
        if ((currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY + 1) || (currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY - 1))
        {
            // End cell in the middle of a three along X. Slot 1 is the centre that MatchArray
            // compares with.
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);

            if (MatchArray(piecesInMatch, 1, 3, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                return true;
            }

            // End cell first, with the run extending toward +X.
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 1, 3, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                return true;
            }

            // End cell last, with the run extending toward -X.
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);

            if (MatchArray(piecesInMatch, 1, 3, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 3;
                return true;
            }

            // Along the drag axis, only the two cells past the end and away from the start are
            // tried; a run passing through the start cell is not checked.
            if (currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY - 1)
            {
                piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
                piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

                if (MatchArray(piecesInMatch, 1, 3, -1))
                {
                    colsToChange = new int[cols];
                    colsToChange[currentDrag.endY] = 1;
                    colsToChange[currentDrag.endY - 1] = 1;
                    colsToChange[currentDrag.endY - 2] = 1;
                    return true;
                }
            }
            else if (currentDrag.startX == currentDrag.endX && currentDrag.endY == currentDrag.startY + 1)
            {
                piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
                piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);

                if (MatchArray(piecesInMatch, 1, 3, -1))
                {
                    colsToChange = new int[cols];
                    colsToChange[currentDrag.endY] = 1;
                    colsToChange[currentDrag.endY + 1] = 1;
                    colsToChange[currentDrag.endY + 2] = 1;
                    return true;
                }
            }
        }
        // -------------------------
        // Check vertical matches
        else if ((currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX + 1) || (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX - 1))
        {
            // A drag along X: the same three placements, now along Y, each spreading over three
            // columns with 1 in each.
            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);

            if (MatchArray(piecesInMatch, 1, 3, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 1;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY - 1] = 1;
                return true;
            }

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 1);
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY - 2);

            if (MatchArray(piecesInMatch, 1, 3, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 1;
                colsToChange[currentDrag.endY - 1] = 1;
                colsToChange[currentDrag.endY - 2] = 1;
                return true;
            }

            piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
            piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 1);
            piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY + 2);

            if (MatchArray(piecesInMatch, 1, 3, -1))
            {
                colsToChange = new int[cols];
                colsToChange[currentDrag.endY] = 1;
                colsToChange[currentDrag.endY + 1] = 1;
                colsToChange[currentDrag.endY + 2] = 1;
                return true;
            }

            // Then the two cells past the end along X. All three lie in column endY, hence 3.
            if (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX + 1)
            {
                piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
                piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX + 1, currentDrag.endY);
                piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX + 2, currentDrag.endY);

                if (MatchArray(piecesInMatch, 1, 3, -1))
                {
                    colsToChange = new int[cols];
                    colsToChange[currentDrag.endY] = 3;
                    return true;
                }
            }
            else if (currentDrag.startY == currentDrag.endY && currentDrag.endX == currentDrag.startX - 1)
            {
                piecesInMatch[1] = GC.GetPieceOnPosition(currentDrag.endX, currentDrag.endY);
                piecesInMatch[0] = GC.GetPieceOnPosition(currentDrag.endX - 1, currentDrag.endY);
                piecesInMatch[2] = GC.GetPieceOnPosition(currentDrag.endX - 2, currentDrag.endY);

                if (MatchArray(piecesInMatch, 1, 3, -1))
                {
                    colsToChange = new int[cols];
                    colsToChange[currentDrag.endY] = 3;
                    return true;
                }
            }
        }
        return false;
    }

    #region SOLVING MATCHES

    /// <summary>
    /// Check if there is a match 5 on the board
    /// </summary>
    bool isMatch5(bool findAll = false)
    {
        // Slides a five-cell window along every row, then down every column, over rows × cols.
        // With findAll false it returns at the first hit, filling piecesInMatch and colsToChange.
        // With findAll true it keeps scanning, adds to allColsToChange and passes each hit to
        // GC.MoveAndDestroyAllPiecesInMatch with code 4. For example, a run of six matches the
        // windows starting at two neighbouring cells and is passed twice.
        piecesInMatch = new PieceController[5];

        // -------------------------
        // Check horizontal matches 5

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // Stops the row once the window would pass the last column. With cols = 8, col
                // runs from 0 to 3, and the last window covers columns 3 to 7.
                if (col + 4 > cols - 1)
                {
                    break;
                }
                // Check all for match 5 on each tile (WARNING: it can return several times the same match)

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row, col + 3);
                piecesInMatch[4] = GC.GetPieceOnPosition(row, col + 4);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        // A row run spreads over five columns, one each; the column run below adds
                        // 5 to a single column instead.
                        allColsToChange[col]++;
                        allColsToChange[col + 1]++;
                        allColsToChange[col + 2]++;
                        allColsToChange[col + 3]++;
                        allColsToChange[col + 4]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        // Each shape goes to the grid as soon as it is found, in its own new list,
                        // so one scan can pass several shapes.
                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 4);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 1;
                        colsToChange[col + 1] = 1;
                        colsToChange[col + 2] = 1;
                        colsToChange[col + 3] = 1;
                        colsToChange[col + 4] = 1;

                        return true;
                    }
                }
            }
        }
        // -------------------------
        // Check vertical matches 5
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                // row+4 must stay on the board. With rows = 9, row runs from 0 to 4.
                if (row + 4 > rows - 1)
                {
                    break;
                }
                // Check all for match 5 on each tile (WARNING: it can return several times the same match)

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[2] = GC.GetPieceOnPosition(row + 2, col);
                piecesInMatch[3] = GC.GetPieceOnPosition(row + 3, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row + 4, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 5;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        // Column runs of five use the same code 4 as row runs.
                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 4);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        // Single-hit mode records the column run as 5 in one column, the same
                        // convention the drag check uses.
                        colsToChange[col] = 5;

                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Check if there is a match L on the board
    /// </summary>
    bool isMatchL(bool findAll = false)
    {
        // Tests every cell as the corner of an L in four orientations in turn: arms toward +col
        // and +row, +col and -row, -col and +row, then -col and -row. Starting the loops at 2, or
        // the break checks, keep every offset inside rows × cols. Hits are handled as in isMatch5,
        // but with special code 3; the corner's column gets 3 and each of the two other columns
        // gets 1.
        piecesInMatch = new PieceController[5];

        // -------------------------
        // Check horizontal matches L
        // LEFT UP
        for (int row = 0; row < rows; row++)
        {
            // The corner row needs two rows below it. With rows = 9, the corner row runs from 0 to
            // 6.
            if (row + 2 > rows - 1)
            {
                break;
            }
            for (int col = 0; col < cols; col++)
            {
                if (col + 2 > cols - 1)
                {
                    break;
                }

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row + 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        // The corner's column holds the corner and its two cells along rows, 3
                        // pieces; the arm along the row adds 1 to each of the next two columns.
                        allColsToChange[col] += 3;
                        allColsToChange[col + 1]++;
                        allColsToChange[col + 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        // Every L hit goes to the grid with special code 3.
                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col + 1] = 1;
                        colsToChange[col + 2] = 1;

                        return true;
                    }
                }
            }
        }

        // -------------------------
        // LEFT DOWN
        for (int row = 2; row < rows; row++)
        {
            // Starting row at 2 keeps row-2 on the board, so this side needs no row break.
            for (int col = 0; col < cols; col++)
            {
                if (col + 2 > cols - 1)
                {
                    break;
                }
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row - 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row - 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col + 1]++;
                        allColsToChange[col + 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col + 1] = 1;
                        colsToChange[col + 2] = 1;

                        return true;
                    }
                }
            }
        }

        // -------------------------
        // RIGHT UP
        for (int row = 0; row < rows; row++)
        {
            if (row + 2 > rows - 1)
            {
                break;
            }
            // Starting col at 2 keeps col-2 valid; only the row needs the upper check.
            for (int col = 2; col < cols; col++)
            {
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col - 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col - 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row + 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col - 1]++;
                        allColsToChange[col - 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col - 1] = 1;
                        colsToChange[col - 2] = 1;

                        return true;
                    }
                }
            }
        }

        // -------------------------
        // RIGHT DOWN
        for (int row = 2; row < rows; row++)
        {
            // Row and col both start at 2 and only negative offsets are used, so these loops need
            // no break.
            for (int col = 2; col < cols; col++)
            {
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col - 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col - 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row - 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row - 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col - 1]++;
                        allColsToChange[col - 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col - 1] = 1;
                        colsToChange[col - 2] = 1;

                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Check if there is a match T on the board
    /// </summary>
    bool isMatchT(bool findAll = false)
    {
        // Tests each cell as part of a T in four orientations, using three cells along a row plus
        // two along the column through one of them. Each orientation's loop start and break keep
        // every offset on the board. Hits are handled as in isMatch5, with code 3; the column
        // holding the cells along rows gets 3 and each of the two other columns gets 1.
        piecesInMatch = new PieceController[5];

        // -------------------------
        // Check horizontal matches T
        // T BEGIN AT UP
        for (int row = 1; row < rows; row++)
        {
            // Starting at row 1, together with this check, keeps row-1 and row+1 on the board.
            // With rows = 9, row runs from 1 to 7.
            if (row + 1 > rows - 1)
            {
                break;
            }
            for (int col = 0; col < cols; col++)
            {
                if (col + 2 > cols - 1)
                {
                    break;
                }
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row - 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row + 1, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col + 1]++;
                        allColsToChange[col + 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        // T shapes share special code 3 with L shapes.
                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col + 1] = 1;
                        colsToChange[col + 2] = 1;

                        return true;
                    }
                }
            }
        }

        // -------------------------
        // T BEGIN AT LEFT
        for (int row = 2; row < rows; row++)
        {
            for (int col = 1; col < cols; col++)
            {
                // col runs from 1 to cols-2, so both col-1 and col+1 exist; row starting at 2
                // covers row-1 and row-2.
                if (col + 1 > cols - 1)
                {
                    break;
                }
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col - 1);
                piecesInMatch[3] = GC.GetPieceOnPosition(row - 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row - 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col + 1]++;
                        allColsToChange[col - 1]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col + 1] = 1;
                        colsToChange[col - 1] = 1;

                        return true;
                    }
                }
            }
        }

        // -------------------------
        // T BEGIN AT RIGHT
        for (int row = 0; row < rows; row++)
        {
            // Rows 0 to rows-3 keep row+1 and row+2 on the board for the cells along the column.
            if (row + 2 > rows - 1)
            {
                break;
            }
            for (int col = 1; col < cols; col++)
            {
                if (col + 1 > cols - 1)
                {
                    break;
                }
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col - 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[3] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row + 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col + 1]++;
                        allColsToChange[col - 1]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col - 1] = 1;
                        colsToChange[col + 1] = 1;

                        return true;
                    }
                }
            }
        }

        // -------------------------
        // T BEGIN AT DOWN
        for (int row = 1; row < rows; row++)
        {
            if (row + 1 > rows - 1)
            {
                break;
            }
            // Only negative column offsets are used here, so starting col at 2 is enough; the row
            // check above covers row-1 and row+1.
            for (int col = 2; col < cols; col++)
            {
                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col - 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col - 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[4] = GC.GetPieceOnPosition(row - 1, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 3;
                        allColsToChange[col - 1]++;
                        allColsToChange[col - 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 3);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 5, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        colsToChange[col - 1] = 1;
                        colsToChange[col - 2] = 1;

                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Check if there is a match 4 on the board
    /// </summary>
    bool isMatch4(bool findAll = false)
    {
        // Four-cell windows along rows, then down columns. In find-all mode, a run along a row
        // goes to the grid with code 1 and a run down a column with code 2. This is the same axis
        // mapping the drag check uses. In single-hit mode the first hit returns, and a column run
        // also sets isHorizontal.
        piecesInMatch = new PieceController[4];

        // -------------------------
        // Check horizontal matches 4

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // With cols = 8, col runs from 0 to 4, so the window never passes column 7.
                if (col + 3 > cols - 1)
                {
                    break;
                }
                // Check horizontal match 4 on each tile (WARNING: it can return several times the same match)

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 2);
                piecesInMatch[3] = GC.GetPieceOnPosition(row, col + 3);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 4, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        // A row run adds 1 to each of four columns; a column run below adds 4 to
                        // one column.
                        allColsToChange[col]++;
                        allColsToChange[col + 1]++;
                        allColsToChange[col + 2]++;
                        allColsToChange[col + 3]++;
                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        // A run along a row (the second coordinate) gets code 1.
                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 1);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 4, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 1;
                        colsToChange[col + 1] = 1;
                        colsToChange[col + 2] = 1;
                        colsToChange[col + 3] = 1;

                        return true;
                    }
                }
            }
        }
        // -------------------------
        // Check vertical matches 4
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                // With rows = 9, row runs from 0 to 5.
                if (row + 3 > rows - 1)
                {
                    break;
                }
                // Check vertical match 4 on each tile (WARNING: it can return several times the same match)

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[2] = GC.GetPieceOnPosition(row + 2, col);
                piecesInMatch[3] = GC.GetPieceOnPosition(row + 3, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 4, -1))
                    {
                        allPiecesInMatches = new List<PieceController>();
                        allColsToChange[col] += 4;
                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }

                        // A run down a column (the first coordinate) gets code 2.
                        GC.MoveAndDestroyAllPiecesInMatch(allPiecesInMatches.ToArray(), false, 2);
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 4, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 4;
                        // Single-hit column run sets isHorizontal, matching the drag check, where
                        // a run along the first coordinate yields code 2.
                        isHorizontal = true;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Check if there is a match 3 on the board
    /// </summary>
    bool isMatch3(bool findAll = false)
    {
        // Three-cell windows along rows, then down columns. Unlike the larger shapes, find-all
        // hits are not sent to the grid here; every matched piece is added once to
        // allPiecesInMatches for isMatch(bool) to destroy. Single-hit mode is what the breaking
        // loop in isMatch(false) calls.
        piecesInMatch = new PieceController[3];

        // -------------------------
        // Check horizontal matches 3

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                if (col + 2 > cols - 1)
                {
                    break;
                }
                // Check horizontal match 3 on each tile (WARNING: it can return several times the same match)

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row, col + 1);
                piecesInMatch[2] = GC.GetPieceOnPosition(row, col + 2);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 3, -1))
                    {
                        // Overlapping windows each add their counts. For example, a row run in
                        // columns 0 to 3 matches at col 0 and col 1, leaving 1, 2, 2, 1, while the
                        // list below still gets only the four distinct pieces.
                        allColsToChange[col]++;
                        allColsToChange[col + 1]++;
                        allColsToChange[col + 2]++;

                        foreach (PieceController match in piecesInMatch)
                        {
                            // Contains keeps each piece once even when windows or crossing runs
                            // share it.
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 3, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 1;
                        colsToChange[col + 1] = 1;
                        colsToChange[col + 2] = 1;

                        return true;
                    }
                }
            }
        }
        // -------------------------
        // Check vertical matches 3
        for (int col = 0; col < cols; col++)
        {
            for (int row = 0; row < rows; row++)
            {
                if (row + 2 > rows - 1)
                {
                    break;
                }
                // Check vertical match 3 on each tile (WARNING: it can return several times the same match)

                piecesInMatch[0] = GC.GetPieceOnPosition(row, col);
                piecesInMatch[1] = GC.GetPieceOnPosition(row + 1, col);
                piecesInMatch[2] = GC.GetPieceOnPosition(row + 2, col);
                if (findAll)
                {
                    if (MatchArray(piecesInMatch, 0, 3, -1))
                    {
                        // A column run adds all three of its pieces to one column.
                        allColsToChange[col] += 3;
                        foreach (PieceController match in piecesInMatch)
                        {
                            if (!allPiecesInMatches.Contains(match))
                            {
                                allPiecesInMatches.Add(match);
                            }
                        }
                    }
                }
                else
                {
                    if (MatchArray(piecesInMatch, 0, 3, -1))
                    {
                        colsToChange = new int[cols];
                        colsToChange[col] = 3;
                        return true;
                    }
                }
            }
        }
        return false;
    }
    #endregion

    #region BOARD

    /// <summary>
    /// Returns {row, col} of the first cell of the first three-run, scanning along the second index
    /// first and then along the first, or an empty array when there is none. A 0 cell never starts
    /// a run. Since all three values must equal a nonzero first value, a 0 cell never joins one
    /// either. Bounds come from the array itself, not from the level data.
    /// </summary>
    int[] isMatch3Board(int[,] board)
    {
        // Scratch for the three compared values; the method returns a new array either way.
        int[] piece = new int[3];

        // Horizontal match check
        for (int row = 0; row < board.GetLength(0); row++)
        {
            for (int col = 0; col < board.GetLength(1); col++)
            {
                // col+2 must be a valid index. With 8 columns, col stops at 5.
                if (col + 2 >= board.GetLength(1))
                {
                    break;
                }
                // Check horizontal match 3 on each tile
                piece[0] = board[row, col];
                piece[1] = board[row, col + 1];
                piece[2] = board[row, col + 2];

                // Windows starting on 0 are skipped, so three zeros in a row are not a match.
                if (piece[0] != 0)
                {
                    if ((piece[0] == piece[1]) && (piece[1] == piece[2]))
                    {
                        // Found match 3 on (row, col) tile
                        return new int[] { row, col };
                    }
                }
            }
        }

        // Vertical match check
        for (int col = 0; col < board.GetLength(1); col++)
        {
            for (int row = 0; row < board.GetLength(0); row++)
            {
                if (row + 2 >= board.GetLength(0))
                {
                    break;
                }
                // Check vertical match 3 on each tile
                piece[0] = board[row, col];
                piece[1] = board[row + 1, col];
                piece[2] = board[row + 2, col];

                if (piece[0] != 0)
                {
                    if ((piece[0] == piece[1]) && (piece[1] == piece[2]))
                    {
                        return new int[] { row, col };
                    }
                }
            }
        }
        // The empty array signals a match-free board and ends the loop in isMatchBoard.
        return new int[0];
    }

    /// <summary>
    /// Looks for any single one-step move that would make a three-run, and returns the first piece
    /// that can make it, or null when no move exists. Each piece is tested against four
    /// destinations, one step in each direction. For each destination there are three pairs beside
    /// it across the move and one pair further along the same line. A COLORBOMB is returned at
    /// once; DROPPER pieces and pieces on a tile whose cage reports GetIsSpecial are skipped.
    /// </summary>
    public PieceController isAnyMatch()
    {
        // These buffers are reused for every cell and fully refilled before each use.
        PieceController[] pieceBreaker1 = new PieceController[2], pieceBreaker2 = new PieceController[2], pieceBreaker3 = new PieceController[2], pieceBreaker4 = new PieceController[2];
        PieceController[] othersPiece1 = new PieceController[3], othersPiece2 = new PieceController[3], othersPiece3 = new PieceController[3], othersPiece4 = new PieceController[3];
        PieceController checkPiece;

        // Loop bounds come from the level data here, not from the rows and cols cached in Start.
        LevelDataJson.Level levelData = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevel();

        for (int row = 0; row < levelData.rows; row++)
        {
            for (int col = 0; col < levelData.cols; col++)
            {
                // ---------------------------------------------------
                // Get all pieces for check
                checkPiece = GC.GetPieceOnPosition(row, col);

                // Diagonal cells and cells two steps out, grouped by quadrant: 1 is -row/-col, 2
                // is -row/+col, 3 is +row/-col, 4 is +row/+col. Index 0 is the diagonal neighbour,
                // 1 is the cell two columns off, and 2 is the cell two rows off.
                othersPiece1[0] = GC.GetPieceOnPosition(row - 1, col - 1);
                othersPiece1[1] = GC.GetPieceOnPosition(row - 1, col - 2);
                othersPiece1[2] = GC.GetPieceOnPosition(row - 2, col - 1);

                othersPiece2[0] = GC.GetPieceOnPosition(row - 1, col + 1);
                othersPiece2[1] = GC.GetPieceOnPosition(row - 1, col + 2);
                othersPiece2[2] = GC.GetPieceOnPosition(row - 2, col + 1);

                othersPiece3[0] = GC.GetPieceOnPosition(row + 1, col - 1);
                othersPiece3[1] = GC.GetPieceOnPosition(row + 1, col - 2);
                othersPiece3[2] = GC.GetPieceOnPosition(row + 2, col - 1);

                othersPiece4[0] = GC.GetPieceOnPosition(row + 1, col + 1);
                othersPiece4[1] = GC.GetPieceOnPosition(row + 1, col + 2);
                othersPiece4[2] = GC.GetPieceOnPosition(row + 2, col + 1);

                // Pairs in line with the check cell, two and three steps away: 1 toward -row, 2
                // toward +row, 3 toward -col, 4 toward +col. One step toward a pair closes a
                // straight run.
                pieceBreaker1[0] = GC.GetPieceOnPosition(row - 2, col);
                pieceBreaker1[1] = GC.GetPieceOnPosition(row - 3, col);

                pieceBreaker2[0] = GC.GetPieceOnPosition(row + 2, col);
                pieceBreaker2[1] = GC.GetPieceOnPosition(row + 3, col);

                pieceBreaker3[0] = GC.GetPieceOnPosition(row, col - 2);
                pieceBreaker3[1] = GC.GetPieceOnPosition(row, col - 3);

                pieceBreaker4[0] = GC.GetPieceOnPosition(row, col + 2);
                pieceBreaker4[1] = GC.GetPieceOnPosition(row, col + 3);
                // ---------------------------------------------------

                if (checkPiece != null)
                {
                    // DROPPER pieces are never reported as movable.
                    if (checkPiece.specType == PieceController.SpecialType.DROPPER)
                        continue;
                    // The cage and destination tiles are looked up by the piece's CurrentX and
                    // CurrentY, while its neighbours came from the loop's row and col, so the
                    // pairs only line up when those coordinates are the same.
                    if (GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY).cage.GetIsSpecial())
                        continue;
                    // A color bomb counts as a move on its own, before any neighbour test.
                    if (checkPiece.specType == PieceController.SpecialType.COLORBOMB)
                        return checkPiece;

                    // Check all combinations for match 3 or make special
                    if (MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece1[0], othersPiece1[1] }, GC.GetTile(checkPiece.CurrentX - 1, checkPiece.CurrentY)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece1[0], othersPiece2[0] }, GC.GetTile(checkPiece.CurrentX - 1, checkPiece.CurrentY)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece2[0], othersPiece2[1] }, GC.GetTile(checkPiece.CurrentX - 1, checkPiece.CurrentY)) ||

                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece3[0], othersPiece3[1] }, GC.GetTile(checkPiece.CurrentX + 1, checkPiece.CurrentY)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece3[0], othersPiece4[0] }, GC.GetTile(checkPiece.CurrentX + 1, checkPiece.CurrentY)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece4[0], othersPiece4[1] }, GC.GetTile(checkPiece.CurrentX + 1, checkPiece.CurrentY)) ||

                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece1[2], othersPiece1[0] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY - 1)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece1[0], othersPiece3[0] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY - 1)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece3[0], othersPiece3[2] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY - 1)) ||

                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece2[2], othersPiece2[0] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY + 1)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece2[0], othersPiece4[0] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY + 1)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, othersPiece4[0], othersPiece4[2] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY + 1)) ||

                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, pieceBreaker1[0], pieceBreaker1[1] }, GC.GetTile(checkPiece.CurrentX - 1, checkPiece.CurrentY)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, pieceBreaker2[0], pieceBreaker2[1] }, GC.GetTile(checkPiece.CurrentX + 1, checkPiece.CurrentY)) ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, pieceBreaker3[0], pieceBreaker3[1] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY - 1))
                        ||
                        MatchArrayWithMustPlayableTile(new PieceController[] { checkPiece, pieceBreaker4[0], pieceBreaker4[1] }, GC.GetTile(checkPiece.CurrentX, checkPiece.CurrentY + 1)))
                    {
                        // Worked case: a piece at (3,3), pieces of the same type at (2,2) and
                        // (2,1), and tile (2,3) playable and fillable. The first combination
                        // holds, so moving the piece to (2,3) would complete a run, and it is
                        // returned.
                        return checkPiece;
                    }
                }
            }
        }
        return null;
    }


    /// <summary>
    /// Runs the same sixteen move tests as isAnyMatch on an int board, where 0 never matches and
    /// off-board neighbours read as 0. The cage and destination tiles come from the grid at the
    /// same (row, col), so the board must follow the grid's layout. It must also be at least
    /// levelData.rows × levelData.cols, since board[row, col] is read directly. There are no
    /// DROPPER or COLORBOMB cases here.
    /// </summary>
    public bool isAnyMatchOnBoard(int[,] board)
    {
        int[] pieceBreaker1 = new int[2], pieceBreaker2 = new int[2], pieceBreaker3 = new int[2], pieceBreaker4 = new int[2];
        int[] othersPiece1 = new int[3], othersPiece2 = new int[3], othersPiece3 = new int[3], othersPiece4 = new int[3];
        int checkPiece;

        // Loop bounds come from the level data, not from the board array's own size.
        LevelDataJson.Level levelData = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfCurrentLevel();

        for (int row = 0; row < levelData.rows; row++)
        {
            for (int col = 0; col < levelData.cols; col++)
            {
                // ---------------------------------------------------
                // Get all pieces for check
                checkPiece = board[row, col];

                // Neighbours are read through GetNumberFromBoard, so cells such as row-3 or col+3
                // past an edge give 0 and cannot match.
                othersPiece1[0] = GetNumberFromBoard(board, row - 1, col - 1);
                othersPiece1[1] = GetNumberFromBoard(board, row - 1, col - 2);
                othersPiece1[2] = GetNumberFromBoard(board, row - 2, col - 1);

                othersPiece2[0] = GetNumberFromBoard(board, row - 1, col + 1);
                othersPiece2[1] = GetNumberFromBoard(board, row - 1, col + 2);
                othersPiece2[2] = GetNumberFromBoard(board, row - 2, col + 1);

                othersPiece3[0] = GetNumberFromBoard(board, row + 1, col - 1);
                othersPiece3[1] = GetNumberFromBoard(board, row + 1, col - 2);
                othersPiece3[2] = GetNumberFromBoard(board, row + 2, col - 1);

                othersPiece4[0] = GetNumberFromBoard(board, row + 1, col + 1);
                othersPiece4[1] = GetNumberFromBoard(board, row + 1, col + 2);
                othersPiece4[2] = GetNumberFromBoard(board, row + 2, col + 1);

                pieceBreaker1[0] = GetNumberFromBoard(board, row - 2, col);
                pieceBreaker1[1] = GetNumberFromBoard(board, row - 3, col);

                pieceBreaker2[0] = GetNumberFromBoard(board, row + 2, col);
                pieceBreaker2[1] = GetNumberFromBoard(board, row + 3, col);

                pieceBreaker3[0] = GetNumberFromBoard(board, row, col - 2);
                pieceBreaker3[1] = GetNumberFromBoard(board, row, col - 3);

                pieceBreaker4[0] = GetNumberFromBoard(board, row, col + 2);
                pieceBreaker4[1] = GetNumberFromBoard(board, row, col + 3);
                // ---------------------------------------------------

                if ((checkPiece != 0) && (!GC.GetTile(row, col).cage.GetIsSpecial()))
                {
                    // Check all combinations for match 3 or make special
                    if (MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece1[0], othersPiece1[1] }, GC.GetTile(row - 1, col)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece1[0], othersPiece2[0] }, GC.GetTile(row - 1, col)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece2[0], othersPiece2[1] }, GC.GetTile(row - 1, col)) ||

                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece3[0], othersPiece3[1] }, GC.GetTile(row + 1, col)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece3[0], othersPiece4[0] }, GC.GetTile(row + 1, col)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece4[0], othersPiece4[1] }, GC.GetTile(row + 1, col)) ||

                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece1[2], othersPiece1[0] }, GC.GetTile(row, col - 1)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece1[0], othersPiece3[0] }, GC.GetTile(row, col - 1)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece3[0], othersPiece3[2] }, GC.GetTile(row, col - 1)) ||

                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece2[2], othersPiece2[0] }, GC.GetTile(row, col + 1)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece2[0], othersPiece4[0] }, GC.GetTile(row, col + 1)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, othersPiece4[0], othersPiece4[2] }, GC.GetTile(row, col + 1)) ||

                        MatchArrayWithIntBoard(new int[] { checkPiece, pieceBreaker1[0], pieceBreaker1[1] }, GC.GetTile(row - 1, col)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, pieceBreaker2[0], pieceBreaker2[1] }, GC.GetTile(row + 1, col)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, pieceBreaker3[0], pieceBreaker3[1] }, GC.GetTile(row, col - 1)) ||
                        MatchArrayWithIntBoard(new int[] { checkPiece, pieceBreaker4[0], pieceBreaker4[1] }, GC.GetTile(row, col + 1)))
                    {
                        // The first workable move ends the search; the method returns false only
                        // after every cell fails.
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Bounds-checked read, with x as the first index and y as the second. Anything outside the
    /// array reads as 0, which the int matchers treat as no match.
    /// </summary>
    int GetNumberFromBoard(int[,] board, int x, int y)
    {
        bool inLowerBounds = (x >= 0 && y >= 0);
        bool inUpperBounds = (x < board.GetLength(0) && y < board.GetLength(1));
        bool onBoard = inLowerBounds && inUpperBounds;

        return onBoard ? board[x, y] : 0;
    }

    #endregion


    /// <summary>
    /// True when every slot is non-null, has the type of the slot at centerIndex, and that type is
    /// not NONE. All types must equal the centre's, so the count of non-NONE pieces is either 0 or
    /// the array length. Comparing it with neededPiecesInMatch therefore needs exactly that many
    /// real pieces. For example, five pieces of one real type pass with needed 5, while five NONE
    /// pieces count 0 and fail.
    /// </summary>
    bool MatchArray(PieceController[] piecesInMatch, int centerIndex, int neededPiecesInMatch, int debugNumber = -1)
    {
        // An array shorter than needed can never reach the count.
        if (piecesInMatch.Length < neededPiecesInMatch)
        {
            return false;
        }

        int neededPiecesMatched = 0;
        foreach (PieceController piece in piecesInMatch)
        {
            // A missing piece, or any type that differs from the centre, ends the check at once.
            if ((piece == null) || (piece.type != piecesInMatch[centerIndex].type))
            {
                return false;
            }

            if (piece.type != PieceController.Type.NONE)
            {
                neededPiecesMatched++;
            }
        }

        return (neededPiecesMatched == neededPiecesInMatch) ? true : false;
    }

    /// <summary>
    /// The destination tile must exist, be playable and be fillable. Then the same non-null,
    /// same-type, non-NONE test as MatchArray is applied, with the first piece as the reference and
    /// a fixed count of 3.
    /// </summary>
    bool MatchArrayWithMustPlayableTile(PieceController[] piecesInMatch, TileInfo mustBePlayable)
    {
        int neededPiecesMatched = 0;

        if (mustBePlayable != null)
        {
            if ((mustBePlayable != null) && (!mustBePlayable.IsPlayable || !mustBePlayable.CanBeFilled))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        // Pieces are compared to slot 0, the piece that would move, instead of to a centre index.
        foreach (PieceController piece in piecesInMatch)
        {
            if ((piece == null) || (piece.type != piecesInMatch[0].type))
            {
                return false;
            }

            if (piece.type != PieceController.Type.NONE)
            {
                neededPiecesMatched++;
            }
        }

        // Callers always pass three pieces, so this requires all three to be real and of one type.
        return (neededPiecesMatched == 3) ? true : false;
    }

    /// <summary>
    /// Int-board counterpart of MatchArrayWithMustPlayableTile. The tile must exist, be playable
    /// and be fillable, and all three values must be nonzero and equal to the first. For example,
    /// {2, 2, 2} passes, while {2, 2, 0} and {0, 0, 0} fail.
    /// </summary>
    bool MatchArrayWithIntBoard(int[] piecesInMatch, TileInfo mustBePlayable)
    {
        int neededPiecesMatched = 0;

        if (mustBePlayable != null)
        {
            if ((mustBePlayable != null) && (!mustBePlayable.IsPlayable || !mustBePlayable.CanBeFilled))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        foreach (int piece in piecesInMatch)
        {
            // A 0 anywhere, including an off-board neighbour read through GetNumberFromBoard,
            // rejects the triple.
            if ((piece == 0) || (piece != piecesInMatch[0]))
            {
                return false;
            }

            neededPiecesMatched++;
        }

        return (neededPiecesMatched == 3) ? true : false;
    }
}
