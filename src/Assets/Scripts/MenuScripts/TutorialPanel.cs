/*
 * Shows a per-level tutorial card by fading a CanvasGroup in and out. OpenPanel looks up the
 * chosen level's tutorial in SaveData and either starts the fade-in or hides the object at once.
 * ClosePanel starts the fade-out, which Update then runs each frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPanel : MonoBehaviour
{
    private float velocity;
    [SerializeField] private float smoothTime = 0.1f;

    private bool hasToOpen;
    private bool hasToClose;

    [SerializeField] private CanvasGroup cg;
    [SerializeField] private TMP_Text descText;
    [SerializeField] private Image itemImage;

    private void Update()
    {
        // Opening wins if both flags are set. Each fade stops at 0.99 or 0.01 because SmoothDamp
        // only approaches its target. Both fades share one velocity.
        if (hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref velocity, smoothTime);

            if (cg.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if(hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocity, smoothTime);

            if(cg.alpha < 0.01f)
            {
                hasToClose = false;

                gameObject.SetActive(false);
            }
        }
    }

    public void OpenPanel()
    {
        int index = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetChoosenLevel();
        SaveData.Tutorial[] tutorials = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().tutorials;
        
        for(int i = 0; i < tutorials.Length; i++)
        {
            // Only the first tutorial whose level matches is used. It is shown only while the
            // chosen level is also the last unlocked one, so replaying an earlier level shows
            // nothing.
            if (tutorials[i].level == index)
            {
                if (index != GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLastUnlockedLevel())
                    break;

                hasToOpen = true;

                descText.GetComponent<GetLocation>().SetTextByID(tutorials[i].key);
                itemImage.sprite = (tutorials[i].sprite);
                break;
            }
        }

        // When nothing was armed, the panel is hidden straight away without any fade.
        if(hasToOpen == false)
            gameObject.SetActive(false);
    }

    public void ClosePanel()
    {
        hasToClose = true;
    }

}
