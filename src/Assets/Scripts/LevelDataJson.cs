/*
 * Turns a level-editor JSON asset into per-level grids and goal lists that other code fetches by
 * 1-based level number. LoadDataFromJson runs from Awake, and from OnValidate in the editor. It
 * parses the asset and works out each level's size from the largest cell coordinates. It then
 * flips the cells into row-major order and encodes them into flat integer arrays held in
 * bufLevels. LoadData reshapes those flat arrays into the two-dimensional arrays of levels, which
 * GetDataOfLevel and GetDataOfCurrentLevel read. The passes must run in that order, because
 * LoadData reads only bufLevels and the lengths the first pass set.
 */
using UnityEngine;

public class LevelDataJson : MonoBehaviour
{
    /// <summary>
    /// Final, two-dimensional form of every level, indexed [row, column]; replaced wholesale on
    /// each parse of an assigned asset.
    /// </summary>
    public Levels levels;
    /// <summary>
    /// Intermediate flat form: each per-cell array holds one value per JSON cell in row-major
    /// order, written by LoadDataFromJson and read only by LoadData.
    /// </summary>
    private BufLevels bufLevels;
    /// <summary>
    /// Raw parse of the asset; kept after loading but read only inside LoadDataFromJson.
    /// </summary>
    private LevelsJson levelsJson;

    [SerializeField]
    private TextAsset levelDataAsset;
    /// <summary>
    /// 1-based number of the level GetDataOfCurrentLevel returns; level 1 is levels.levels[0].
    /// </summary>
    public int levelNumber;
    /// <summary>
    /// Not set in this class; Loading reads it to skip its splash panel and sets it true once that
    /// panel has faded out.
    /// </summary>
    public bool loaded;


    private void Awake()
    {
        // Parses the asset at startup too, so the data exists in builds, where the engine does not
        // call OnValidate.
        OnValidate();
    }

    /// <summary>
    /// Reshapes each buffered level into levels.levels[i] by allocating rows-by-cols arrays,
    /// copying the scalar fields and then walking the flat arrays in row-major order. Fields are
    /// assigned one by one, so emptyRows and emptyCols survive; LoadDataFromJson writes them
    /// straight into levels. goals is an array, so it is copied by reference and both forms share
    /// the same Goal[].
    /// </summary>
    private void LoadData()
    {
        for (int i = 0; i < bufLevels.levels.Length; i++)
        {
            // Flat index into the buffered arrays; advancing it once per cell keeps it equal to
            // k*cols + p.
            int j = 0;
            levels.levels[i].playableTiles = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].tiles = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].slime = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].cage = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].box = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].stone = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].pot = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].cake = new int[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
            levels.levels[i].levelNumber = bufLevels.levels[i].levelNumber;
            levels.levels[i].cols = bufLevels.levels[i].cols;
            levels.levels[i].rows = bufLevels.levels[i].rows;
            levels.levels[i].goals = bufLevels.levels[i].goals;
            levels.levels[i].numberOfColors = bufLevels.levels[i].numberOfColors;

            for (int k = 0; k < bufLevels.levels[i].rows; k++)
            {
                for (int p = 0; p < bufLevels.levels[i].cols; p++)
                {

                    // Example with cols = 4: cell [1, 2] takes flat index 1*4 + 2 = 6. Each flat
                    // array must hold at least rows*cols entries.
                    levels.levels[i].playableTiles[k, p] = bufLevels.levels[i].playableTiles[j];
                    levels.levels[i].tiles[k, p] = bufLevels.levels[i].tiles[j];
                    levels.levels[i].slime[k, p] = bufLevels.levels[i].slime[j];
                    levels.levels[i].cage[k, p] = bufLevels.levels[i].cage[j];
                    levels.levels[i].box[k, p] = bufLevels.levels[i].box[j];
                    levels.levels[i].stone[k, p] = bufLevels.levels[i].stone[j];
                    levels.levels[i].pot[k, p] = bufLevels.levels[i].pot[j];
                    levels.levels[i].cake[k, p] = bufLevels.levels[i].cake[j];
                    j++;
                }
            }
        }
    }
    
    /// <summary>
    /// Rebuilds both bufLevels and levels from the asset. levels.levels starts as an array of
    /// default entries, which LoadData fills at the end.
    /// </summary>
    public void LoadDataFromJson()
    {
        if (levelDataAsset != null)
        {
            levelsJson = JsonUtility.FromJson<LevelsJson>(levelDataAsset.text);
            bufLevels.levels = new BufLevel[levelsJson.levels.Length];
            levels.levels = new Level[levelsJson.levels.Length];
            for (int i = 0; i < bufLevels.levels.Length; i++)
            {
                bufLevels.levels[i].levelNumber = levelsJson.levels[i].levelNumber;

                // Each flat array gets one slot per JSON cell; slots left unset stay 0, which here
                // means no slime, cage, box, stone, pot, cake or foreground tile.
                int length = levelsJson.levels[i].grid.startingState.Length;
                bufLevels.levels[i].playableTiles = new int[length];
                bufLevels.levels[i].tiles = new int[length];
                bufLevels.levels[i].slime = new int[length];
                bufLevels.levels[i].cage = new int[length];
                bufLevels.levels[i].box = new int[length];
                bufLevels.levels[i].stone = new int[length];
                bufLevels.levels[i].pot = new int[length];
                bufLevels.levels[i].cake = new int[length];

                // The JSON does not store the grid size, so it is taken from the largest x
                // (columns) and largest y (rows), plus one because coordinates start at 0.
                // Example: cells reaching x = 6 and y = 8 give 7 columns and 9 rows.
                int colSize = 0;
                int rowSize = 0;
                for (int j = 0; j < levelsJson.levels[i].grid.startingState.Length; j++)
                {

                    if (levelsJson.levels[i].grid.startingState[j].x > colSize)
                    {
                        colSize = levelsJson.levels[i].grid.startingState[j].x;
                    }
                    if (levelsJson.levels[i].grid.startingState[j].y > rowSize)
                    {
                        rowSize = levelsJson.levels[i].grid.startingState[j].y;
                    }
                }

                bufLevels.levels[i].rows = rowSize + 1;
                bufLevels.levels[i].cols = colSize + 1;
                // Indexed [x, y], as the coordinates arrive.
                StartingState[,] gridStates = new StartingState[bufLevels.levels[i].cols, bufLevels.levels[i].rows];


                // Each cell goes to its own coordinates, so the JSON order does not matter. The
                // loops only fix the count at cols*rows, so the list must hold at least that many
                // entries. A coordinate given twice keeps the later cell, and unlisted cells stay
                // default: background 0, no spawn point and no exit.
                int counter = 0;
                for (int k = 0; k < bufLevels.levels[i].cols; k++)
                {
                    for (int L = 0; L < bufLevels.levels[i].rows; L++)
                    {
                        gridStates[levelsJson.levels[i].grid.startingState[counter].x, levelsJson.levels[i].grid.startingState[counter].y] = levelsJson.levels[i].grid.startingState[counter];
                        counter++;
                    }
                }
                // Transposes to [row, column] and flips the y axis so the largest y lands in row
                // 0.
                StartingState[,] grid = new StartingState[bufLevels.levels[i].rows, bufLevels.levels[i].cols];
                counter = 0;
                for (int k = 0; k < gridStates.GetLength(0); k++)
                {
                    for (int j = 0; j < gridStates.GetLength(1); j++)
                    {
                        // Example with rows = 3: y = 0 goes to row 2 and y = 2 goes to row 0.
                        counter = gridStates.GetLength(1) - 1 - j;
                        grid[counter, k] = gridStates[k, j];

                    }
                }
                // Encodes the cells in row-major order, so counter equals k*cols + j, the same
                // order LoadData reads back.
                counter = 0;
                for (int k = 0; k < grid.GetLength(0); k++)
                {
                    for (int j = 0; j < grid.GetLength(1); j++)
                    {
                        // playableTiles codes are 2 for a spawn point, 3 for an exit, 1 for an
                        // ordinary cell and 0 for a hole (set below); spawn outranks exit when
                        // both flags are set.
                        if (grid[k, j].setSpawnPoint)
                        {
                            bufLevels.levels[i].playableTiles[counter] = 2;
                        }
                        else if (grid[k, j].setExit)
                        {
                            bufLevels.levels[i].playableTiles[counter] = 3;
                        }
                        else
                        {
                            bufLevels.levels[i].playableTiles[counter] = 1;
                        }
                        if (grid[k, j].setBackground.background == 0)
                        {
                            if (grid[k, j].setSpawnPoint)
                            {
                                bufLevels.levels[i].playableTiles[counter] = 2;
                            }
                            else if (grid[k, j].setExit)
                            {
                                bufLevels.levels[i].playableTiles[counter] = 3;
                            }
                            else
                            {
                                bufLevels.levels[i].playableTiles[counter] = 1;
                            }
                        }
                        else if (grid[k, j].setBackground.background == 1)
                        {
                            // Background 1 overrides the spawn and exit codes and marks the cell
                            // as a hole.
                            bufLevels.levels[i].playableTiles[counter] = 0;
                        }
                        else if (grid[k, j].setBackground.background == 2)
                        {
                            // Backgrounds 2 to 6 store their layer count in the matching array,
                            // while the cell keeps the playable code chosen above.
                            bufLevels.levels[i].slime[counter] = grid[k, j].setBackground.layers;
                        }
                        else if (grid[k, j].setBackground.background == 3)
                        {
                            bufLevels.levels[i].cage[counter] = grid[k, j].setBackground.layers;
                        }
                        else if (grid[k, j].setBackground.background == 4)
                        {
                            bufLevels.levels[i].box[counter] = grid[k, j].setBackground.layers;
                        }
                        else if (grid[k, j].setBackground.background == 5)
                        {
                            bufLevels.levels[i].cake[counter] = grid[k, j].setBackground.layers;
                        }
                        else if (grid[k, j].setBackground.background == 6)
                        {
                            bufLevels.levels[i].stone[counter] = grid[k, j].setBackground.layers;
                        }
                        else if (grid[k, j].setBackground.background == 7)
                        {
                            // A pot records only its presence, as 1, whatever its layers.
                            bufLevels.levels[i].pot[counter] = 1;
                        }

                        //Foreground
                        if (grid[k, j].setForeground.foreground == 21)
                        {
                            // Only foreground 21 is recorded; any other foreground value leaves
                            // tiles at 0.
                            bufLevels.levels[i].tiles[counter] = 1;
                        }

                        counter++;
                    }
                }

                // Counts the rows, then the columns, made entirely of holes (background 1). The
                // counts go directly into levels because BufLevel has no such fields.
                int holeCount = 0;
                levels.levels[i].emptyRows = 0;
                for (int k = 0; k < grid.GetLength(0); k++)
                { 
                    holeCount = 0;
                    for (int j = 0; j < grid.GetLength(1); j++)
                    {
                        if (grid[k, j].setBackground.background == 1)
                        {
                            holeCount++;
                        }
                    }
                    if (holeCount == grid.GetLength(1))
                    {
                        levels.levels[i].emptyRows++;
                    }
                }
                levels.levels[i].emptyCols = 0;
                for (int j = 0; j < grid.GetLength(1); j++)
                {
                    holeCount = 0;
                    for (int k = 0; k < grid.GetLength(0); k++)
                    {
                        if (grid[k, j].setBackground.background == 1)
                        {
                            holeCount++;
                        }
                    }
                    if (holeCount == grid.GetLength(0))
                    {
                        levels.levels[i].emptyCols++;
                    }
                }

                bufLevels.levels[i].numberOfColors = levelsJson.levels[i].levelSettings.maxNrOfColors;



                // One goal per condition across all triggers, flattened into a single array;
                // triggers with 2 and 1 conditions give 3 goals.
                counter = 0;
                for (int j = 0; j < levelsJson.levels[i].levelSettings.triggers.Length; j++)
                {
                    counter += levelsJson.levels[i].levelSettings.triggers[j].conditions.Length;
                }
                bufLevels.levels[i].goals = new Goal[counter];
                counter = 0;
                for (int j = 0; j < levelsJson.levels[i].levelSettings.triggers.Length; j++)
                {
                    for (int L = 0; L < levelsJson.levels[i].levelSettings.triggers[j].conditions.Length; L++)
                    {
                        // goalIndex is [category, kind]. The category follows conditionType 0 to
                        // 3, except that foreground-21 conditions move to category 2. A condition
                        // matching no branch keeps {0, 0} and goalValue 0.
                        bufLevels.levels[i].goals[counter].goalIndex = new int[2];
                        if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].conditionType == 0)
                        {
                            bufLevels.levels[i].goals[counter].goalIndex[0] = 0;
                            // Types 0 and 1 read elements[0], so these conditions need at least
                            // one element. For a foreground-1 element, colors 1 to 5 map to kinds
                            // 5, 4, 6, 7 and 1; any other color leaves kind 0 and no target value.
                            if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].foreground == 1)
                            {
                                if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].color == 1)
                                {
                                    bufLevels.levels[i].goals[counter].goalIndex[1] = 5;
                                    bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].color == 2)
                                {
                                    bufLevels.levels[i].goals[counter].goalIndex[1] = 4;
                                    bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].color == 3)
                                {
                                    bufLevels.levels[i].goals[counter].goalIndex[1] = 6;
                                    bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].color == 4)
                                {
                                    bufLevels.levels[i].goals[counter].goalIndex[1] = 7;
                                    bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].color == 5)
                                {
                                    bufLevels.levels[i].goals[counter].goalIndex[1] = 1;
                                    bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                                }
                            }else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].foreground == 21)
                            {
                                // This branch sets no goalValue, so it stays 0.
                                bufLevels.levels[i].goals[counter].goalIndex[0] = 2;
                            }

                        }
                        else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].conditionType == 1)
                        {
                            bufLevels.levels[i].goals[counter].goalIndex[0] = 1;
                            // Backgrounds 2, 5, 6 and 7 map to kinds 1, 6, 4 and 5; other
                            // backgrounds keep kind 0 with no target value.
                            if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].background == 2)
                            {
                                bufLevels.levels[i].goals[counter].goalIndex[1] = 1;
                                bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                            }
                            else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].background == 5)
                            {
                                //Cake
                                bufLevels.levels[i].goals[counter].goalIndex[1] = 6;
                                bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                            }
                            else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].background == 6)
                            {
                                //Stone
                                bufLevels.levels[i].goals[counter].goalIndex[1] = 4;
                                bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                            }
                            else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].elements[0].background == 7)
                            {
                                //POT
                                bufLevels.levels[i].goals[counter].goalIndex[1] = 5;
                                bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                            }


                        }
                        else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].conditionType == 2)
                        {
                            // Types 2 and 3 carry only a category and a target value; kind stays
                            // 0.
                            bufLevels.levels[i].goals[counter].goalIndex[0] = 2;
                            bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                        }
                        else if (levelsJson.levels[i].levelSettings.triggers[j].conditions[L].conditionType == 3)
                        {
                            bufLevels.levels[i].goals[counter].goalIndex[0] = 3;
                            bufLevels.levels[i].goals[counter].goalValue = levelsJson.levels[i].levelSettings.triggers[j].conditions[L].maxSetting;
                        }




                        counter++;
                    }
                }
            }

            // Called only after every level has been buffered, because it loops over all of
            // bufLevels.
            LoadData();
        }
    }

    /// <summary>
    /// The editor calls this whenever inspector values change, so swapping the asset rebuilds the
    /// data without entering play mode.
    /// </summary>
    private void OnValidate()
    {
        

        LoadDataFromJson();

    }

    /// <summary>
    /// 1-based lookup. A number outside 1 to the level count returns a default Level whose arrays
    /// and goals are null and whose numbers are 0.
    /// </summary>
    public Level GetDataOfLevel(int levelNum)
    {
        if (levelNum >= 1 && levelNum <= levels.levels.Length)
        {
            return levels.levels[levelNum -1];
        }
        return new Level();
    }
    /// <summary>
    /// Same bounds rule as GetDataOfLevel, applied to levelNumber.
    /// </summary>
    public Level GetDataOfCurrentLevel()
    {
        if (levelNumber >= 1 && levelNumber <= levels.levels.Length)
        {
            return levels.levels[levelNumber - 1];
        }
        return new Level();
    }

    /// <summary>
    /// Grids are indexed [row, column], with row 0 holding the cells of largest y.
    /// </summary>
    [System.Serializable]
    public struct Level
    {
        public int levelNumber;
        public int rows;
        public int cols;
        public int[,] playableTiles;
        public int[,] tiles;
        public int[,] slime;
        public int[,] cage;
        public int[,] box;
        public int[,] stone;
        public int[,] pot;
        public int[,] cake;
        public Goal[] goals;
        public int numberOfColors;
        public int emptyCols;
        public int emptyRows;
    }
    [System.Serializable]
    public struct BufLevel
    {
        public int levelNumber;
        public int rows;
        public int cols;
        public int[] playableTiles;
        public int[] tiles;
        public int[] slime;
        public int[] cage;
        public int[] box;
        public int[] stone;
        public int[] pot;
        public int[] cake;
        public Goal[] goals;
        public int numberOfColors;
    }
    [System.Serializable]
    public struct Levels
    {
        public Level[] levels;
    }
    [System.Serializable]
    public struct BufLevels
    {
        public BufLevel[] levels;
    }
    /// <summary>
    /// goalIndex holds [category, kind] and goalValue the condition's maxSetting, or 0 where no
    /// branch sets it.
    /// </summary>
    [System.Serializable]
    public struct Goal
    {
        public int[] goalIndex;
        public int goalValue;
    }

    //From Json
    [System.Serializable]
    public struct LevelsJson
    {
        public LevelJson[] levels;
    }

    [System.Serializable]
    public struct LevelJson
    {
        public Grid grid;
        public LevelSettings levelSettings;
        public int levelNumber;
    }
    [System.Serializable]
    public struct Grid
    {
        /// <summary>
        /// One entry per cell, each carrying its own x and y.
        /// </summary>
        public StartingState[] startingState;
    }
    [System.Serializable]
    public struct StartingState
    {
        public int x;
        public int y;
        public bool setExit;
        public BackGround setBackground;
        public ForeGround setForeground;
        public bool setSpawnPoint;
    }
    [System.Serializable]
    public struct LevelSettings
    {
        public Trigger[] triggers;
        public int maxNrOfColors;
    }
    [System.Serializable]
    public struct BackGround
    {
        public int layers;
        public int background;
    }
    [System.Serializable]
    public struct ForeGround
    {
        public int color;
        public int foreground;
    }
    [System.Serializable]
    public struct Trigger
    {
        public Condition[] conditions;
    }
    [System.Serializable]
    public struct Condition
    {
        public Element[] elements;
        public int maxSetting;
        public int conditionType;
    }
    [System.Serializable]
    public struct Element
    {
        public int layer;
        public int background;
        public int color;
        public int foreground;
    }
}
