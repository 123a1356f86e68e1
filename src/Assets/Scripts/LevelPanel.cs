/*
 * Shows the details popup for one map level: Open records where it was tapped, fills in the level
 * label and goal icons, and stores the chosen level in SaveData. Update then eases the popup from
 * that point toward the world origin while it grows to full scale and the backdrop fades in.
 * Setting hasToClose reverses the motion, and the object deactivates once the fade is done. Each
 * activation runs OnEnable, which resets the popup to its hidden start state.
 */
using UnityEngine;

public class LevelPanel : Panel
{
    [Header("Level Changing objects")]

    [SerializeField] private TMPro.TMP_Text levelText;
    [SerializeField] private GameObject goalPrefab;
    [SerializeField] private Transform goalsParent, powersPanel;
    [SerializeField] private Panel powersInfoPanel;
    [SerializeField] private AudioClip buttonClick;

    private Vector3 startPos;
    private Vector3 endPos;
    private Vector3 velocity = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;

    /// <summary>
    /// Clears goal icons left from the previous Open so new ones do not pile up. Unity defers
    /// Destroy to the end of the frame, so destroying children while looping over them is fine.
    /// </summary>
    private void OnEnable() {
        background.alpha = 0;
        endPos = Vector3.zero;
        panel.transform.localScale = Vector3.zero;
        panel.alpha = 1;
        foreach (Transform item in goalsParent)
        {
            Destroy(item.gameObject);
        }
    }

    private void Update()
    {
        if (hasToOpen)
        {
            // SmoothDamp only approaches its target, so the 0.99 and 0.01 alpha cut-offs end each
            // phase. Scale and position keep separate velocity fields because SmoothDamp stores
            // its running speed in the ref argument.
            background.alpha = Mathf.SmoothDamp(background.alpha, 1, ref fVelocity, smoothTime);
            panel.transform.localScale = Vector3.SmoothDamp(panel.transform.localScale, Vector3.one, ref velocity, smoothTime);
            panel.transform.position = Vector3.SmoothDamp(panel.transform.position, endPos, ref velocity2, smoothTime);
            if (background.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        } else if (hasToClose)
        {
            background.alpha = Mathf.SmoothDamp(background.alpha, 0, ref fVelocity, smoothTime);
            panel.transform.localScale = Vector3.SmoothDamp(panel.transform.localScale, Vector3.zero, ref velocity, smoothTime);
            panel.transform.position = Vector3.SmoothDamp(panel.transform.position, startPos, ref velocity2, smoothTime);
            // Deactivating here makes OnEnable run again before the next opening.
            if (background.alpha < 0.01f)
            {
                hasToClose = false;
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only hasToOpen is set here, so the motion runs in Update and needs the object to be active.
    /// With num 12, the label is the "LevelKey" text followed by " 12". The stored ChoosenLevel is
    /// what MapInfo's glow refresh compares against.
    /// </summary>
    public void Open(Vector3 pos, int num) {
        levelText.gameObject.GetComponent<GetLocation>().SetAndAddText("LevelKey", " " + num.ToString());
        startPos = pos;
        panel.transform.position = startPos;
        hasToOpen = true;
        hasToClose = false;
        AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        sounds.PlayOneShot(transitionClips[1], sounds.volume);
        SetGoals(GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().GetDataOfLevel(num).goals);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().ChoosenLevel = num;
    }

    public void SetGoals(LevelDataJson.Goal[] goalsData) {
        int count = 0;

        for (int i = 0; i < goalsData.Length; i++)
        {
            // Only goals whose first goalIndex entry is below 3 are shown, and only those are
            // counted. For example, four shown goals shrink the row to 0.8 scale, while three or
            // fewer keep it at 1.
            if (goalsData[i].goalIndex[0] < 3) 
            {
                GameObject tempGoal = Instantiate(goalPrefab, Vector3.zero, Quaternion.identity, goalsParent);
                tempGoal.name = "goal_" + count;
                tempGoal.transform.SetParent(goalsParent);
                GoalData gd = tempGoal.GetComponent<GoalData>();
                gd.Index = goalsData[i].goalValue;
                gd.Type = goalsData[i].goalIndex;
                count += 1;
            }
        }
        if (count > 3) {
            goalsParent.localScale = Vector3.one * 0.8f;
        }
        else
        {
            goalsParent.localScale = Vector3.one;
        }
    }

    public void Play() {
        if (buttonClick != null) {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("Level", false);
    }

    /// <summary>
    /// The powers panel transform goes straight to SaveData.SetPower.
    /// </summary>
    public void SavePowers() {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetPower(powersPanel);
    }

    public void OpenInfo() {
        if (buttonClick != null)
        {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }
        powersInfoPanel.gameObject.SetActive(true);
        powersInfoPanel.Open();
    }
}
