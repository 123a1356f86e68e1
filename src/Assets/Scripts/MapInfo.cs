/*
 * Drives a map page of level buttons. A button click resolves the tapped button's level number and
 * sends it, with the button position, to MapSpawner. It also stores the number in LevelDataJson
 * and starts a loop that re-syncs every button's glow every half second. Level entries set
 * themselves up through the LevelNum setter, which fills the label, hides unused slots, marks boss
 * levels and applies the unlock state from SaveData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapInfo : MonoBehaviour
{
    public Level[] levelsInMap;
    private int choosenLevel;
    public bool isRiver;
    [SerializeField] private AudioClip buttonClick;

    /// <summary>
    /// Stopping all coroutines first keeps a single glow-refresh loop running. btn must be one of
    /// the buttons in levelsInMap; otherwise GetIndexOfButton returns -1 and the array lookup
    /// fails.
    /// </summary>
    public void GetLevelNumber(Button btn) {
        if (buttonClick != null)
        {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }
        StopAllCoroutines();
        StartCoroutine(UpdateButtonsEvery(0.5f));
        choosenLevel = levelsInMap[GetIndexOfButton(btn)].LevelNum;
        GameObject.FindGameObjectWithTag("MapSystem").GetComponent<MapSpawner>().GetLevelNumber(btn.transform.position, choosenLevel);
        GameObject.FindGameObjectWithTag("Data").GetComponent<LevelDataJson>().levelNumber = choosenLevel;
    }

    int GetIndexOfButton(Button btn) 
    {
        for (int i = 0; i < levelsInMap.Length; i++)
        {
            if (levelsInMap[i].levelBtn == btn) 
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The loop repeats by having each pass start a new instance of itself after the wait. The
    /// chain continues until StopAllCoroutines runs or the object is disabled. SaveData is looked
    /// up again on every pass and for every entry.
    /// </summary>
    IEnumerator UpdateButtonsEvery(float time) {
        yield return new WaitForSeconds(time);
        for (int i = 0; i < levelsInMap.Length; i++)
        {
            if (levelsInMap[i].LevelNum == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel())
            {
                levelsInMap[i].glow.SetActive(true);
            }
            else
            {
                levelsInMap[i].glow.SetActive(false);
            }
        }

        StartCoroutine(UpdateButtonsEvery(time));
    }

    [System.Serializable]
    public struct Level {
        int levelNum;
        [SerializeField] private TMP_Text levelNumText;
        public Button levelBtn;
        public GameObject glow;
        public Image buttonImage;
        private bool isUnlocked;
        private bool isSmallBossLevel;
        private bool isBigBossLevel;
        [SerializeField] private Sprite unlockedLevel, sBossLevel, bBossLevel;

        #region Properties
        public int LevelNum 
        { 
            get 
            {
                return levelNum;
            }
            set
            {
                levelNum = value;
                levelNumText.text = levelNum.ToString();

                // A number below 1 hides the button and skips the boss, unlock and glow setup.
                if (levelNum < 1)
                {
                    levelBtn.gameObject.SetActive(false);
                    return;
                }
                // The check for 10 runs first, so 20 becomes a big boss level only and 15 a small
                // boss level. Both flags are set before IsUnlocked, because its setter picks the
                // sprite from them.
                if (levelNum % 10 == 0)
                {
                    IsBigBossLevel = true;
                }
                else if (levelNum % 5 == 0) 
                {
                    IsSmallBossLevel = true;
                }

                IsUnlocked = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().IsUnlockedLevel(levelNum);
                levelBtn.gameObject.SetActive(true);

                // Glow is shown only on the entry matching SaveData's chosen level.
                if (LevelNum == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel())
                {
                    glow.SetActive(true);
                }
                else if (glow.activeInHierarchy)
                {
                    glow.SetActive(false);
                }
            }
        }

        public bool IsUnlocked
        {
            get { return isUnlocked; }
            // The button is clickable only when unlocked. A sprite is assigned only for unlocked
            // levels, so a locked level keeps whatever image it already has.
            set { 
                isUnlocked = value;
                levelBtn.interactable = isUnlocked;
                if (isUnlocked)
                {
                    if (isBigBossLevel)
                    {
                        buttonImage.sprite = bBossLevel;
                    } else if (isSmallBossLevel) 
                    {
                        buttonImage.sprite = sBossLevel;
                    } 
                    else 
                    {
                        buttonImage.sprite = unlockedLevel;
                    }
                }
            }
        }

        public bool IsSmallBossLevel 
        {
            get { return isSmallBossLevel; }
            set { isSmallBossLevel = value; }
        }

        public bool IsBigBossLevel 
        {
            get { return isBigBossLevel; }
            set { isBigBossLevel = value; }
        }
        #endregion
    }
}
