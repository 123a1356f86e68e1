/*
 * Holds one level parsed from a JSON TextAsset with JsonUtility; LoadLevelData replaces levelData,
 * and _levelData reads it.
 */
using UnityEngine;

public class LevelData : MonoBehaviour
{
    [SerializeField] LevelPanel lp;
    public GridController.Level levelData;

    public GridController.Level _levelData
    {
        get { return levelData; }
    }

    public void LoadLevelData(TextAsset LevelDataAsset)
    {
        levelData = JsonUtility.FromJson<GridController.Level>(LevelDataAsset.text);
    }
}
