/*
 * Shows one goal row in the summary panel. The background and point sprites show whether the goal
 * was reached, and the icon is picked from the type code by the same rules as the in-game goal
 * display.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoalDataInPanel : MonoBehaviour
{
    [SerializeField]
    private Sprite[] indexPointBgs = new Sprite[2];
    [SerializeField]
    private Sprite[] bgSprites = new Sprite[2];
    [SerializeField]
    private Sprite[] spritesType;
    [SerializeField]
    private Sprite[] spritesTypeOthers;
    [SerializeField]
    private Sprite[] spritesJewels;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private Image pointImage;

    /// <summary>
    /// Ustawia wygląd celu w panelu.
    /// </summary>
    public void SetGoal(bool state, int[] type)
    {
        // Index 0 of both two-sprite arrays is the reached look, and index 1 is the missed look.
        if (state)
        {
            bgImage.sprite = bgSprites[0];
            pointImage.sprite = indexPointBgs[0];
        }
        else
        {
            bgImage.sprite = bgSprites[1];
            pointImage.sprite = indexPointBgs[1];
        }

        // For types 2 and 3 only type[0] is read; any other type[0] keeps the prefab's existing
        // sprite.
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
