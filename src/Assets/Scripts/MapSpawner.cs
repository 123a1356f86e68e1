/*
 * Keeps a scrolling column of map chunks under mapParent, recycling one chunk at a time as the
 * view scrolls and numbering the level buttons on each new chunk. Start seeds lastSpawnedLevel
 * from the chosen level and numbers the chunks already in the scene. While no drag is in progress,
 * OnTriggerStay2D destroys the chunk at one end and instantiates another at the opposite end,
 * using the last vector from GetScrollVector to pick the end. SetLevelOnMap advances or rewinds
 * lastSpawnedLevel as it labels buttons and records the target button, which Update scrolls toward
 * after a short delay.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System.Collections;

public class MapSpawner : MonoBehaviour
{
    /// <summary>
    /// Ordered top to bottom, matching mapParent's child order; the trigger code reads indexes 0
    /// and 5, so it expects six entries.
    /// </summary>
    public List<MapInfo> mapsOnScreen;
    public GameObject[] mapPrefabs;
    public Transform mapParent;

    /// <summary>
    /// Last scroll vector from GetScrollVector; a y of 0.5 or more makes the trigger add a chunk on
    /// top, anything lower adds one at the bottom.
    /// </summary>
    Vector2 drag;

    /// <summary>
    /// The two prefab counters cycle between 1 and 3, which selects prefab indexes 0 to 2;
    /// lastSpawnedLevel is the running level number that SetLevelOnMap counts from.
    /// </summary>
    int lastSpawnedMapOnTop = 1, lastSpawnedMapOnDown = 2, lastSpawnedLevel = 0;
    /// <summary>
    /// Each bridge flag records whether the last chunk added at that end was the river prefab, so
    /// two rivers are never added back to back at the same end.
    /// </summary>
    bool bridgeSpawnedOnTop = true, bridgeSpawnedOnBottom = false, isDragging = false;
    [SerializeField] private LevelPanel levelPanel;
    [SerializeField] private ScrollRect scrollRect;

    [SerializeField] private float speed = 0;

    [SerializeField] private int levelLimit = 200;
    [SerializeField] private int levelButtonToFind;
    [SerializeField] private int indexToFind;
    [SerializeField] private MapInfo findedMapInfo;

    [SerializeField] private Vector3 buttonPosition = Vector3.zero;
    /// <summary>
    /// Set by SetFindedAfter; while true, Update keeps scrolling until the target button is inside
    /// the ±0.4 band.
    /// </summary>
    private bool finded = false;

    public void Start() {
        // Both lookups expect an object tagged Data holding LevelDataJson and SaveData; levelLimit
        // becomes the number of levels in the data.
        levelLimit = GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().levels.levels.Length;
        SetLastSpawnedLevel(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel());

        // Numbering runs from the last entry up, so the bottom chunk receives the lowest level
        // numbers.
        for (int i = mapsOnScreen.Count - 1; i >= 0; i--)
        {
            SetLevelOnMap(mapsOnScreen[i]);
        }

        // SetLevelOnMap fills findedMapInfo when a button matches levelButtonToFind; the 0.03
        // second wait delays the auto-scroll.
        if (findedMapInfo != null)
        {
            StartCoroutine(SetFindedAfter(0.03f));
        }
    }

    /// <summary>
    /// Scroll direction is chosen only while speed is 0, from the button's world y: below -0.4
    /// gives -3500, above 0.4 gives 3500; scrolling stops once y falls inside that band.
    /// </summary>
    void Update() {
        if (finded) {
            buttonPosition = findedMapInfo.levelsInMap[indexToFind].levelBtn.transform.position;

            if (speed == 0) {
                if (buttonPosition.y < -0.4f) {
                    speed = -3500;
                } else if (buttonPosition.y > 0.4f) {
                    speed = 3500;
                }
                
            }
            float height = scrollRect.content.sizeDelta.y;
            float offset = speed * Time.deltaTime;
            // Converts pixels per second into normalized units: at speed 3500, a 0.02 s frame and
            // content height 7000, the position moves by 70 / 7000 = 0.01.
            scrollRect.verticalNormalizedPosition += offset / height;
            if (buttonPosition.y > -0.4f && buttonPosition.y < 0.4f) {
                speed = 0;
                finded = false;
            }
        }
    }

    IEnumerator SetFindedAfter(float time) {
        yield return new WaitForSeconds(time);
        finded = true;
    }

    /// <summary>
    /// Levels below 4 target button 4 and level 4 targets button 5; otherwise the chosen level
    /// itself is the target.
    /// </summary>
    public void SetLastSpawnedLevel(int level) {
        if (level < 4)
        {
            levelButtonToFind = 4;
        }
        else if (level == 4)
        {
            levelButtonToFind = 5;
        }
        else
        {
            levelButtonToFind = level;
        }
        // Rounds down to the start of a 20-level block: level 45 gives (44/20)*20 = 40, so
        // numbering starts at 41, while level 20 gives 0.
        lastSpawnedLevel = Mathf.FloorToInt((level - 1) / 20) * 20;
    }

    public void GetScrollVector(Vector2 v2) {
        drag = v2;
    }

    /// <summary>
    /// Runs every physics step while an overlap lasts, so a chunk is recycled on each of those
    /// steps.
    /// </summary>
    public void OnTriggerStay2D(Collider2D col)
    {
        if (isDragging == false)
        {
            if (drag.y >= 0.5f)
            {
                // Stops adding chunks on top once the level limit is reached and the top chunk is
                // a river.
                if (lastSpawnedLevel >= levelLimit && IsRiverSpawnedOnMap(true))
                {
                    return;
                }

                // This counter picks the prefab for chunks added on top, wrapping from 3 back to
                // 1.
                lastSpawnedMapOnDown += 1;
                if (lastSpawnedMapOnDown > 3)
                {
                    lastSpawnedMapOnDown = 1;
                }

                mapParent.GetComponent<LayoutGroup>().childAlignment = TextAnchor.LowerCenter;
                // The bottom chunk is the one discarded when a chunk is added on top.
                GameObject temp = mapsOnScreen[5].gameObject;

                mapsOnScreen.Remove(mapsOnScreen[5]);
                Destroy(temp);
                mapParent.localPosition = new Vector3(mapParent.localPosition.x, mapParent.localPosition.y + 1030, mapParent.localPosition.z);

                // A river replaces a normal chunk when lastSpawnedLevel sits on a multiple of 20,
                // the previous top spawn was not a river and no river is on screen.
                if (lastSpawnedLevel % 20 == 0 && bridgeSpawnedOnTop == false && IsRiverSpawnedOnMap() == false)
                {
                    temp = Instantiate(mapPrefabs[3], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                    if (lastSpawnedLevel == levelLimit && temp.GetComponent<RiverLogic>() != null)
                    {
                        temp.GetComponent<RiverLogic>().SetBridgeInvisible();
                    }
                    bridgeSpawnedOnTop = true;
                }
                else
                {
                    temp = Instantiate(mapPrefabs[lastSpawnedMapOnDown - 1], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                    bridgeSpawnedOnTop = false;
                }

                temp.transform.SetParent(mapParent);
                // Sibling index 0 and list index 0 keep the hierarchy and mapsOnScreen in the same
                // top-to-bottom order.
                temp.transform.SetSiblingIndex(0);

                mapsOnScreen.Insert(0, temp.GetComponent<MapInfo>());

                SetLevelOnMap(mapsOnScreen[0]);

                // Destroy takes effect at the end of the frame, so the old bottom chunk is still a
                // child; child 1 is the chunk directly below the new one, and a river there gets
                // the new chunk as its mapAfterBridge.
                if (mapParent.GetChild(1).gameObject.GetComponent<RiverLogic>() != null) 
                {
                    mapParent.GetChild(1).gameObject.GetComponent<RiverLogic>().mapAfterBridge = temp.GetComponent<MapInfo>();
                }


            }
            else
            {
                // Nothing is added below once numbering has rewound to 20 or less.
                if (lastSpawnedLevel > 20)
                {
                    lastSpawnedMapOnTop -= 1;
                    if (lastSpawnedMapOnTop < 1)
                    {
                        lastSpawnedMapOnTop = 3;
                    }

                    mapParent.GetComponent<LayoutGroup>().childAlignment = TextAnchor.UpperCenter;
                    GameObject temp = mapsOnScreen[0].gameObject;
                    mapsOnScreen.Remove(mapsOnScreen[0]);
                    Destroy(temp);
                    mapParent.localPosition = new Vector3(mapParent.localPosition.x, mapParent.localPosition.y - 1030, mapParent.localPosition.z);

                    if (lastSpawnedLevel % 20 == 0 && bridgeSpawnedOnBottom == false && IsRiverSpawnedOnMap() == false)
                    {
                        temp = Instantiate(mapPrefabs[3], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                        bridgeSpawnedOnBottom = true;
                    }
                    else
                    {
                        temp = Instantiate(mapPrefabs[lastSpawnedMapOnTop - 1], new Vector3(0, 0, 0), Quaternion.identity, mapParent);
                        bridgeSpawnedOnBottom = false;
                    }

                    temp.transform.SetParent(mapParent);
                    // The destroyed top chunk still counts as a child until the frame ends, so
                    // index 6 is the last of seven children.
                    temp.transform.SetSiblingIndex(6);

                    // After the removal, list index 5 is the bottom of the column.
                    mapsOnScreen.Insert(5, temp.GetComponent<MapInfo>());

                    SetLevelOnMap(mapsOnScreen[5], false);

                    // With the destroyed chunk still at child 0, child 5 is the chunk just above
                    // the new river.
                    if (temp.GetComponent<RiverLogic>() != null)
                    {
                        temp.GetComponent<RiverLogic>().mapAfterBridge = mapParent.GetChild(5).gameObject.GetComponent<MapInfo>();
                    }
                }
            }
        }
    }

    public void BeginDrag() {
        isDragging = true;
    }

    public void EndDrag() {
        isDragging = false;
    }

    /// <summary>
    /// With needToBeOnTop, only the top chunk is checked; otherwise any on-screen chunk whose name
    /// contains River counts.
    /// </summary>
    public bool IsRiverSpawnedOnMap(bool needToBeOnTop = false) {
        if (needToBeOnTop == false)
        {
            foreach (MapInfo mi in mapsOnScreen)
            {
                if (mi.gameObject.name.Contains("River"))
                {
                    return true;
                }
            }

            return false;
        } else
        {
            return mapsOnScreen[0].gameObject.name.Contains("River");
        }
    }

    /// <summary>
    /// With add true, numbering runs upward from lastSpawnedLevel + 1 and leaves lastSpawnedLevel
    /// at the highest number assigned; with add false it walks buttons from last to first,
    /// labelling each lastSpawnedLevel - 20 and then decrementing.
    /// </summary>
    public void SetLevelOnMap(MapInfo mi, bool add = true) {
        if (add)
        {
            if (mi.isRiver)
            {
                mi.gameObject.GetComponent<RiverLogic>().beforeLevel = lastSpawnedLevel + 1;
                // Integer division: at lastSpawnedLevel 40 the river gets beforeLevel 41 and
                // NeedToBeLevel 3.
                mi.gameObject.GetComponent<RiverLogic>().NeedToBeLevel = Mathf.RoundToInt((lastSpawnedLevel / 20) + 1);
            }
            else
            {
                for (int i = 0; i < mi.levelsInMap.Length; i++)
                {
                    lastSpawnedLevel += 1;
                    // Buttons past levelLimit get LevelNum 0, but lastSpawnedLevel still counts up
                    // for them.
                    if (lastSpawnedLevel > levelLimit)
                    {
                        mi.levelsInMap[i].LevelNum = 0;
                    }
                    else
                    {
                        mi.levelsInMap[i].LevelNum = lastSpawnedLevel;
                        // Remembers where the target button landed so Update can scroll to it.
                        if (levelButtonToFind == lastSpawnedLevel)
                        {
                            indexToFind = i;
                            findedMapInfo = mi;
                        }
                    }
                }
            }
        }
        else 
        {
            if (mi.isRiver)
            {
                // At lastSpawnedLevel 60 this gives beforeLevel 41 and NeedToBeLevel 3, the same
                // values the upward path gives at 40.
                mi.gameObject.GetComponent<RiverLogic>().beforeLevel = lastSpawnedLevel - 20 + 1;
                mi.gameObject.GetComponent<RiverLogic>().NeedToBeLevel = Mathf.RoundToInt((lastSpawnedLevel / 20));
            }
            else 
            {
                // For five buttons starting from 60, the last button gets 40 and the first 36,
                // leaving lastSpawnedLevel at 55.
                for (int i = mi.levelsInMap.Length - 1; i >= 0; i--)
                {
                    mi.levelsInMap[i].LevelNum = lastSpawnedLevel - 20;
                    lastSpawnedLevel -= 1;
                }
            }
        }
    }

    public void GetLevelNumber(Vector3 pos, int num) {
        levelPanel.gameObject.SetActive(true);
        levelPanel.Open(pos, num);
    }

    public void AddCoins() {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value += 30;
    }

    public void UnlockLevels() {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().UnlockNextLevel(-2, false);
    }
}
