/*
 * Controls a river crossing on the map, made of a button that shows a required level and a bridge
 * animator whose state comes from the save data. Setting NeedToBeLevel refreshes the label and
 * picks the button sprite by comparing it with the player's tier level. It then shows the bridge
 * as built, idle or invisible according to bridge and level progress. UnlockBridge later reads
 * that sprite to decide whether to open the bridge or send the player to Missions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class RiverLogic : MonoBehaviour
{
    [SerializeField]
    private Animator bridgeAnimator;
    [SerializeField]
    private Button button;
    [SerializeField]
    private TMP_Text buttonText;
    [SerializeField]
    private Sprite[] buttonSprites;
    [SerializeField]
    private int needToBeLevel;

    public MapInfo mapAfterBridge;
    public int beforeLevel;

    /// <summary>
    /// The setter also reads beforeLevel, so assign that field first or the bridge state is worked
    /// out from a stale value.
    /// </summary>
    public int NeedToBeLevel
    {
        get => needToBeLevel; set
        {
            needToBeLevel = value;
            buttonText.text = needToBeLevel.ToString();
            // Example: with needToBeLevel 5 and currentLevel 7, sprite 0 (requirement met) is
            // used; with needToBeLevel 8 it is sprite 1. Equal levels count as met.
            if (needToBeLevel <= GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetTierSystem().currentLevel)
            {
                button.gameObject.GetComponent<Image>().sprite = buttonSprites[0];
            }
            else
            {
                button.gameObject.GetComponent<Image>().sprite = buttonSprites[1];
            }
            // Bridges before nextBridgeToUnlock replay the bridge animation. The checks run in
            // this order, so a passed bridge never reaches the idle cases.
            if (beforeLevel < GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().nextBridgeToUnlock)
            {
                button.gameObject.SetActive(false);
                bridgeAnimator.Play("BridgeAnim");
            }
            else if (beforeLevel <= GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLastUnlockedLevel())
            {
                button.gameObject.SetActive(false);
                bridgeAnimator.Play("Idle");
            }
            else
            {
                // Only this branch leaves the button visible.
                bridgeAnimator.Play("IdleInvis");
            }
        }
    }

    public void UnlockBridge()
    {
        // The sprite serves as the state flag set by NeedToBeLevel: sprite 0 means the level
        // requirement was met.
        if (button.gameObject.GetComponent<Image>().sprite == buttonSprites[0])
        {
            button.gameObject.SetActive(false);
            bridgeAnimator.Play("BridgeAnim");
            // Runs before the loop, so the loop compares against the last unlocked level as it
            // stands after this call.
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().UnlockNextLevel(beforeLevel, true);
            for (int i = 0; i < mapAfterBridge.levelsInMap.Length; i++)
            {
                // Only the first map level with that number is marked unlocked; if none matches,
                // nothing changes.
                if (mapAfterBridge.levelsInMap[i].LevelNum == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLastUnlockedLevel())
                {
                    mapAfterBridge.levelsInMap[i].IsUnlocked = true;
                    break;
                }
            }
        }
        else
        {
            // The requirement is not met, so the button sends the player to the Missions scene
            // instead.
            GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("Missions", false);
        }
    }

    /// <summary>
    /// Hides only the button; the bridge animator keeps its current state.
    /// </summary>
    public void SetBridgeInvisible()
    {
        button.gameObject.SetActive(false);
    }
}
