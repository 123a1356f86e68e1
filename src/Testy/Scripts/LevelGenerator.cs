/*
 * Converts a level JSON text asset into flat per-level arrays whenever the component is validated
 * in the editor. JsonUtility first fills the Json mirror structs. OnValidate then places each
 * level's starting cells in a grid and flips it so the highest y comes first. It flattens that
 * grid row by row into tile and obstacle arrays and turns trigger conditions into Goal entries.
 * PrintBoard logs each converted playable-tile layout to the console.
 */
using System.Text;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    [System.Serializable]
    public struct Levels
    {
        public Level[] levels;
    }

    /// <summary>
    /// Each int array has one slot per starting-state cell, indexed by row-from-top times cols plus
    /// x, and holds 0 where the cell has nothing of that kind.
    /// </summary>
    [System.Serializable]
    public struct Level
    {
        public int levelNumber;
        public int rows;
        public int cols;
        /// <summary>
        /// Holds 0 for background 1, 2 for a spawn point, 3 for an exit, and 1 otherwise.
        /// </summary>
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
    public struct Goal
    {
        /// <summary>
        /// Holds two entries: [0] is the goal kind taken from the condition type, and [1] is a code
        /// picked from the element's color or background.
        /// </summary>
        public int[] goalIndex;
        public int goalValue;
    }

    /// <summary>
    /// These structs mirror the JSON layout. JsonUtility matches field names to JSON keys, so
    /// renaming a field stops that key from loading.
    /// </summary>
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
        public StartingState[] startingState;
    }

    [System.Serializable]
    public struct StartingState
    {
        /// <summary>
        /// The largest x and y across a level's cells set its width and height.
        /// </summary>
        public int x;
        public int y;
        public bool setExit;
        public BackGround setBackground;
        public ForeGround setForeground;
        public bool setSpawnPoint;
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
    public struct LevelSettings
    {
        public Trigger[] triggers;
        public int maxNrOfColors;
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

    public Levels levels;
    public LevelsJson levelsJson;

    /// <summary>
    /// Only levels with an index below this count are converted. The remaining entries of
    /// levels.levels keep their defaults, with null arrays.
    /// </summary>
    public  int loadNumOfLevels;

    public TextAsset levelFile;

    /// <summary>
    /// Unity calls this in the editor when the script loads or an inspector value changes, so
    /// editing levelFile or loadNumOfLevels reruns the whole conversion.
    /// </summary>
    private  void OnValidate()
    {
        if (levelFile != null)
        {
            levelsJson = JsonUtility.FromJson<LevelsJson>(levelFile.text);

            // The array is sized to every level in the file, even when fewer are converted.
            levels.levels = new Level[levelsJson.levels.Length];
            for(int i = 0; i < levels.levels.Length; i++)
            {
                if (i >= loadNumOfLevels)
                    break;

                levels.levels[i].levelNumber = levelsJson.levels[i].levelNumber;

                // Each array gets one slot per starting-state entry, and the flattening below
                // assumes this count equals rows*cols.
                int length = levelsJson.levels[i].grid.startingState.Length;
                levels.levels[i].playableTiles = new int[length];
                levels.levels[i].tiles = new int[length];

                levels.levels[i].slime = new int[length];
                levels.levels[i].cage = new int[length];
                levels.levels[i].box = new int[length];
                levels.levels[i].stone = new int[length];
                levels.levels[i].pot = new int[length];
                levels.levels[i].cake = new int[length];

                int x = 0, y = 0;

                for (int a = 0; a < levelsJson.levels[i].grid.startingState.Length; a++)
                {
                    if(levelsJson.levels[i].grid.startingState[a].x > x)
                    {
                        x = levelsJson.levels[i].grid.startingState[a].x;
                    }

                    if (levelsJson.levels[i].grid.startingState[a].y > y)
                    {
                        y = levelsJson.levels[i].grid.startingState[a].y;
                    }
                }
                // Coordinates start at 0, so the sizes are the maxima plus one; a largest x of 7
                // and a largest y of 8 give 8 columns and 9 rows.
                levels.levels[i].rows = y + 1;
                levels.levels[i].cols = x + 1;



                StartingState[,] grid = new StartingState[levels.levels[i].cols, levels.levels[i].rows];

                // Exactly cols*rows entries are read in list order, but each lands at its own x,y,
                // so the JSON order doesn't matter. A shorter list throws IndexOutOfRange, and any
                // cell not listed stays default, with false flags and zeros.
                int temp = 0;

                for (int l = 0; l < levels.levels[i].cols; l++)
                {
                    for (int j = 0; j < levels.levels[i].rows; j++)
                    {
                        grid[levelsJson.levels[i].grid.startingState[temp].x, levelsJson.levels[i].grid.startingState[temp].y] = levelsJson.levels[i].grid.startingState[temp];
                        temp++;
                    }
                }

                StartingState[,] gridT = new StartingState[levels.levels[i].rows, levels.levels[i].cols];

                temp = 0;

                for (int e = 0; e < grid.GetLength(0); e++)
                {
                    for (int j = 0; j < grid.GetLength(1); j++)
                    {
                        // Row rows-1-y flips the vertical axis while x becomes the column, so y=0
                        // ends up in the last row; with 3 rows, cell (x=2,y=0) goes to gridT[2,2].
                        temp = grid.GetLength(1) - 1 - j;
                        gridT[temp, e] = grid[e, j];
                    }
                }

                // The flattening is row-major, giving index row*cols+column; with 3 rows and 4
                // columns, cell (x=1,y=0) lands at 2*4+1=9.
                temp = 0;

                for (int z = 0; z < gridT.GetLength(0); z++)
                {
                    for (int j = 0; j < gridT.GetLength(1); j++)
                    {
                        // Spawn is tested before exit, so a cell flagged as both counts as a
                        // spawn.
                        if (gridT[z, j].setSpawnPoint == true)
                            levels.levels[i].playableTiles[temp] = 2;
                        else if(gridT[z, j].setExit == true)
                            levels.levels[i].playableTiles[temp] = 3;
                        else
                            levels.levels[i].playableTiles[temp] = 1;

                        // Only the first matching background applies. Background 1 overwrites the
                        // 2, 3 or 1 just stored with 0, and foreground 21 marks tiles only when
                        // the background is 0. The obstacle arrays store the layer count, except
                        // pot, which stores 1.
                        if (gridT[z, j].setBackground.background == 0 && gridT[z, j].setForeground.foreground == 21)
                            levels.levels[i].tiles[temp] = 1;
                        else if (gridT[z, j].setBackground.background == 1)
                            levels.levels[i].playableTiles[temp] = 0;

                        else if (gridT[z, j].setBackground.background == 2)
                            levels.levels[i].slime[temp] = gridT[z, j].setBackground.layers;
                        else if (gridT[z, j].setBackground.background == 3)
                            levels.levels[i].cage[temp] = gridT[z, j].setBackground.layers;
                        else if (gridT[z, j].setBackground.background == 4)
                            levels.levels[i].box[temp] = gridT[z, j].setBackground.layers;
                        else if (gridT[z, j].setBackground.background == 5)
                            levels.levels[i].cake[temp] = gridT[z, j].setBackground.layers;
                        else if (gridT[z, j].setBackground.background == 6)
                            levels.levels[i].stone[temp] = gridT[z, j].setBackground.layers;
                        else if (gridT[z, j].setBackground.background == 7)
                            levels.levels[i].pot[temp] = 1;

                        temp++;
                    }
                }
                
                levels.levels[i].numberOfColors = levelsJson.levels[i].levelSettings.maxNrOfColors;



                // x still holds the maximum x here, so x+1 is the column count that PrintBoard
                // uses to break lines.
                PrintBoard(levels.levels[i].playableTiles, x + 1);



                /*CONDITIONS
                 * 0 - clear
                 * 1 - need more
                 */


                temp = 0;
                // Every condition across all triggers is counted so that each one gets exactly one
                // Goal.
                for (int p = 0; p < levelsJson.levels[i].levelSettings.triggers.Length; p++)
                {
                    temp += levelsJson.levels[i].levelSettings.triggers[p].conditions.Length;
                }

                levels.levels[i].goals = new Goal[temp];
                temp = 0;

                for (int y1 = 0; y1 < levelsJson.levels[i].levelSettings.triggers.Length; y1++)
                {
                    for (int y2 = 0; y2 < levelsJson.levels[i].levelSettings.triggers[y1].conditions.Length; y2++)
                    {
                        // A new array starts as {0,0} and goalValue starts at 0, and the branches
                        // below overwrite only what they match.
                        levels.levels[i].goals[temp].goalIndex = new int[2];


                        if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].conditionType == 0) //clear
                        {
                            levels.levels[i].goals[temp].goalIndex[0] = 0;

                            // Only the first element is read, so condition types 0 and 1 need at
                            // least one element. Colors outside 1–5 leave goalIndex[1] and
                            // goalValue at 0.
                            if(levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].foreground == 1)
                            {
                                if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].color == 1) //red
                                {
                                    levels.levels[i].goals[temp].goalIndex[1] = 5;
                                    levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].color == 2) //yellow
                                {
                                    levels.levels[i].goals[temp].goalIndex[1] = 4;
                                    levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].color == 3) //magenta
                                {
                                    levels.levels[i].goals[temp].goalIndex[1] = 6;
                                    levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].color == 4) //green
                                {
                                    levels.levels[i].goals[temp].goalIndex[1] = 7;
                                    levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                                }
                                else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].color == 5) //blue
                                {
                                    levels.levels[i].goals[temp].goalIndex[1] = 1;
                                    levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                                }
                            }
                            else if(levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].foreground == 21)
                            {
                                // This branch sets no goalValue, so it stays 0.
                                levels.levels[i].goals[temp].goalIndex[0] = 2;
                            }


                        }
                        else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].conditionType == 1) //need more
                        {
                            levels.levels[i].goals[temp].goalIndex[0] = 1;

                            // A background other than 2, 5, 6 or 7 leaves both the code and the
                            // value at 0.
                            if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].background == 2)
                            {
                                levels.levels[i].goals[temp].goalIndex[1] = 1;
                                levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                            }
                            else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].background == 5)
                            {
                                levels.levels[i].goals[temp].goalIndex[1] = 6;
                                levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                            }
                            else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].background == 6)
                            {
                                levels.levels[i].goals[temp].goalIndex[1] = 4;
                                levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                            }
                            else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].elements[0].background == 7)
                            {
                                levels.levels[i].goals[temp].goalIndex[1] = 5;
                                levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                            }
                        }
                        else if (levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].conditionType == 3) //moves
                        {
                            // Type 3 copies maxSetting without reading the elements. Any other
                            // type, such as 2, leaves the goal as {0,0} with value 0, the same as
                            // a clear goal whose color matched nothing.
                            levels.levels[i].goals[temp].goalIndex[0] = 3;
                            levels.levels[i].goals[temp].goalValue = levelsJson.levels[i].levelSettings.triggers[y1].conditions[y2].maxSetting;
                        }

                        temp++;
                    }
                }
            }
        }  
    }

    /// <summary>
    /// Writes the flat array as rows of cols space-separated values, starting with an empty line so
    /// the board begins on its own console line.
    /// </summary>
    void PrintBoard(int[] board, int cols)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine();

        int temp = 1;
        for (int i = 0; i < board.Length; i++)
        {
            sb.Append(board[i]);
            sb.Append(' ');

            // temp counts the rows already started, and a line break follows index cols*temp-1;
            // for cols=4, breaks come after indices 3, 7 and 11.
            if (i >= cols * temp - 1)
            {
                temp++;
                sb.AppendLine();
            }
        }

        Debug.Log(sb);
    }
}
