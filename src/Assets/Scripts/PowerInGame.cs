/*
 * Drives one power button within a group of sibling buttons. Selecting it deselects the other
 * buttons under the same parent, shows its localized title and description, registers it as the
 * grid controller's selected power and greys the map background. Using it lowers its count and
 * subtracts one from the saved stock of that type. OnValidate maps the type number to a sprite and
 * text keys, and SetPower and UsePower both call it to refresh the icon and button state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PowerInGame : MonoBehaviour
{
    [SerializeField] private WheelObject.ObjSprts sprites;
    [SerializeField] private PowerObject.BgSprts bgSprts;
    [SerializeField] private bool selected = false;
    [SerializeField] private bool used = false;
    [SerializeField] private Transform selectedPowersParent;
    [SerializeField] private GridController gc;
    [SerializeField] private Image bgImage;
    [SerializeField] private Image image;
    [SerializeField] private TMP_Text powerText;
    [SerializeField] private TMP_Text powerTtileText;
    [SerializeField] private Image mapBgImage;
    [SerializeField] private AudioClip buttonClick;

    public bool Selected
    {
        get => selected;

        set
        {
            selected = value;

            if (selected)
            {
                bgImage.sprite = bgSprts.choosen;
                
                // Each other child of the shared parent is deselected. Setting Selected to false
                // never iterates siblings, so this does not loop. A child without a PowerInGame
                // makes GetComponent return null, and the assignment then throws.
                foreach (Transform t in selectedPowersParent)
                {
                    if (t != transform)
                    {
                        t.gameObject.GetComponent<PowerInGame>().Selected = false;
                    }
                }
                
                // The id and idTitle keys are set by the latest OnValidate call. They stay empty
                // until SetPower or OnValidate has run, and they are also empty for type 5.
                powerText.gameObject.GetComponent<GetLocation>().SetText(id, "", "");
                powerTtileText.gameObject.GetComponent<GetLocation>().SetText(idTitle, "", "");
                powerTtileText.gameObject.GetComponent<TitleText>().Show();
            }
            else
            {
                bgImage.sprite = bgSprts.idle;
                // The description is cleared directly rather than through GetLocation.
                powerText.text = "";
            }
        }
    }
    
    public int type;
    public int index;

    public void UsePower()
    {
        // Setting used makes OnValidate disable the button whatever index remains, so each
        // instance can be used once.
        index--;
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().MinusPowerByType(type, 1);
        used = true;
        mapBgImage.color = Color.white;
        OnValidate();
    }

    public void Select()
    {
        // Toggling through the property makes sibling deselection run before the grid controller
        // and map tint are updated.
        Selected = !Selected;
        
        if (Selected)
        {
            if (buttonClick != null)
            {
                AudioSource audioSource = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
                audioSource.PlayOneShot(buttonClick, audioSource.volume);
            }
            
            gc.selectedPower = this;
            mapBgImage.color = new Color32(145, 145, 145, 255);
        }
        else
        {
            gc.selectedPower = null;
            mapBgImage.color = Color.white;
        }
    }

    public void SetPower(int type, int index)
    {
        this.type = type;
        this.index = index;

        OnValidate();
    }

    private string id = "";
    private string idTitle = "";

    /// <summary>
    /// Type numbers 0 to 5 pick specific sprites, and any other value, including a negative one,
    /// falls to the wand.
    /// </summary>
    public void OnValidate()
    {
        switch (type)
        {
            case 0:
                image.sprite = sprites.bomb;
                id = "BoostBombDescKey";
                idTitle = "BoostBombTitleKey";
                break;
            case 1:
                image.sprite = sprites.hammer;
                id = "BoostHammerDescKey";
                idTitle = "BoostHammerTitleKey";
                break;
            case 2:
                image.sprite = sprites.saw;
                id = "BoostSawDescKey";
                idTitle = "BoostSawTitleKey";
                break;
            case 3:
                image.sprite = sprites.slingshot;
                id = "BoostSlingDescKey";
                idTitle = "BoostSlingTitleKey";
                break;
            case 4:
                image.sprite = sprites.spectrum;
                id = "BoostSpectrumDescKey";
                idTitle = "BoostSpectrumTitleKey";
                break;
            case 5:
                image.sprite = sprites.tornado;
                id = "";
                idTitle = "";
                break;
            default:
                image.sprite = sprites.wand;
                id = "BoostWandDescKey";
                idTitle = "BoostWandTitleKey";
                break;
        }

        // For example, SetPower(1, 0) shows the hammer greyed and not clickable, while SetPower(1,
        // 3) keeps it clickable until UsePower sets used.
        if (index == 0 || used)
        {
            bgImage.gameObject.GetComponent<Button>().interactable = false;
            image.color = new Color32(145, 145, 145, 255);
        }
        else
        {
            bgImage.gameObject.GetComponent<Button>().interactable = true;
            image.color = new Color32(255, 255, 255, 255);
        }
    }
}
