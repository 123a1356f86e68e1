/*
 * Displays one level goal: an icon picked from a two-number type code, and a remaining count that
 * blinks the background whenever it changes. Setting Index to zero or below hides the number and
 * shows a check mark with a longer blink, while positive values show the count with a short blink.
 * The first blink request is swallowed, so the first count shown does not flash.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GoalData : MonoBehaviour
{
    [SerializeField]
    private Sprite[] bgSprites = new Sprite[2];
    [SerializeField]
    private Image image;
    [SerializeField]
    private TMP_Text indexText;
    [SerializeField]
    private Sprite[] spritesType;
    [SerializeField]
    private Sprite[] spritesTypeOthers;
    [SerializeField]
    private Sprite[] spritesJewels;
    [SerializeField]
    private GameObject checkObject;
    [SerializeField]
    private Image bgImage;

    private int[] type = new int[2];
    private int index;
    /// <summary>
    /// Consumed by the first BlinkBackground call, which only clears it and does not change the
    /// sprite.
    /// </summary>
    private bool firstTime = true;

    #region Properties

    public int Index
    {
        get
        {
            return index;
        }
        set
        {
            if(value != index)
            {
                index = value;

                // The activeInHierarchy check means the completion state is applied once; later
                // non-positive values are stored but change nothing on screen.
                if (index <= 0 && !checkObject.activeInHierarchy)
                {
                    indexText.text = "";

                    checkObject.SetActive(true);
                    StartCoroutine(BlinkBackground(true));
                }
                else if (index > 0)
                {
                    StartCoroutine(BlinkBackground());
                    indexText.text = index.ToString();
                }
            }   
        }
    }

    public int[] Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;

            // type[0] selects the sprite set: 0 and 1 index the jewel or other sprites by type[1],
            // while 2 and 3 index spritesType by type[0] itself and ignore type[1]; any other
            // value leaves the sprite unchanged.
            switch (type[0])
            {
                case 0:
                    image.sprite = spritesJewels[type[1]];
                    break;
                case 1:
                    image.sprite = spritesTypeOthers[type[1]];
                    break;
                case 2:
                case 3:
                    image.sprite = spritesType[type[0]];
                    break;
            }
        }
    }

    #endregion

    /// <summary>
    /// Coroutine mrugająca tłem celu.
    /// </summary>
    private IEnumerator BlinkBackground(bool longBlink = false)
    {
        if (!firstTime)
        {
            bgImage.sprite = bgSprites[1];

            if (longBlink) { yield return new WaitForSeconds(1f); }
            else { yield return new WaitForSeconds(0.5f); }

            bgImage.sprite = bgSprites[0];
        }
        else { firstTime = false; }
        
    }

}
