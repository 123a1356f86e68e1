/*
 * Drives one power icon, treated as a slot when canBeChoose is false and as a pickable power when
 * true. Selecting a pickable power copies its type and index into the first selected slot under
 * selectedPowersParent, after deselecting whatever pickable power that slot held. Deselecting a
 * pickable power empties the slot that holds its type. Slots exclude each other: selecting one
 * deselects the rest. OnEnable restores state from SaveData, and each SetPower call repaints the
 * icon and badge through OnValidate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PowerObject : MonoBehaviour
{
    [SerializeField] WheelObject.ObjSprts sprites;
    [SerializeField] Sprite plus;
    [SerializeField] BgSprts bgSprts;
    [SerializeField] Transform selectedPowersParent, canBeChoosenPowersParent;

    [SerializeField] private Image bgImage;
    [SerializeField] private Image image;
    [SerializeField] private Sprite[] indexSprts;
    [SerializeField] private Image indexImage;
    [SerializeField] private TMP_Text indexText;
    [SerializeField] private AudioClip buttonClick;
    /// <summary>
    /// A type of -1 marks an empty slot shown with the plus sprite; index is the number shown in
    /// indexText.
    /// </summary>
    public int type;
    public int index;
    /// <summary>
    /// True until the first OnEnable finishes, so restoring a saved selection does not write into
    /// any slot.
    /// </summary>
    [SerializeField] private bool loading = true;
    [SerializeField] private bool selected = false;
    [SerializeField] private bool canBeChoose = false;
    /// <summary>
    /// A slot uses its sibling index; a pickable power stores the position of the slot it filled,
    /// or -1.
    /// </summary>
    public int pos = -1;

    public bool Selected 
    {
        get
        {
            return selected;
        }
        set 
        {
            selected = value;
            if (selected)
            {
                bgImage.sprite = bgSprts.choosen;
                // The recursive setter call on each other slot only resets its background, because
                // canBeChoose is false there.
                if (canBeChoose == false)
                {
                    foreach (Transform obj in selectedPowersParent)
                    {
                        if (obj != transform)
                        {
                            obj.gameObject.GetComponent<PowerObject>().Selected = false;
                        }
                    }
                } else
                {
                    if (loading == false)
                    {
                        int count = 0;
                        foreach (Transform row in selectedPowersParent)
                        {
                            if (row.GetComponent<PowerObject>().Selected)
                            {
                                // If the target slot already holds a power, deselecting that
                                // power's pickable entry runs the else branch below, which clears
                                // the slot before it is refilled.
                                if (row.GetComponent<PowerObject>().type != -1) {
                                    foreach (Transform c_row in canBeChoosenPowersParent)
                                    {
                                        if (row.GetComponent<PowerObject>().type == c_row.GetComponent<PowerObject>().type)
                                        {
                                            c_row.gameObject.GetComponent<PowerObject>().Selected = false;
                                            break;
                                        }
                                    }
                                }

                                // On a slot, SetPower leaves Selected unchanged, so the slot stays
                                // selected while taking this power's type and index.
                                row.GetComponent<PowerObject>().SetPower(type, index, Selected);
                                // count is the slot's position among selectedPowersParent's
                                // children; with no selected slot, pos keeps its old value.
                                pos = count;
                                break;
                            }
                            count++;
                        }
                    }         

                    indexImage.sprite = indexSprts[1];
                    indexText.text = "";
                }
            } else
            {
                bgImage.sprite = bgSprts.idle;
                // Only the first slot whose type matches is reset to the empty plus state.
                if (canBeChoose)
                {
                    foreach (Transform row in selectedPowersParent)
                    {
                        if (row.GetComponent<PowerObject>().type == type)
                        {
                            row.GetComponent<PowerObject>().SetPower(-1, 0);
                            pos = -1;
                            break;
                        }
                    }
                    indexImage.sprite = indexSprts[0];
                    indexText.text = index.ToString();
                }
            }
        }
    }

    public void OnEnable() {
        // A stored pos is kept; only an unassigned slot adopts its sibling index.
        if (!canBeChoose && pos == -1)
        {
            pos = transform.GetSiblingIndex();
        }
        if (canBeChoose)
        {
            SaveData.Power current = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetPower(type);
            SetPower(type, current.index, current.inUseInLevel);
        } else
        {
            // A slot takes the saved in-level power whose pos matches its own; with no match it
            // keeps its current type and index.
            foreach (SaveData.Power current in GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetPowersInLevel().ToArray())
            {
                if (current.pos == pos)
                {
                    SetPower(current.type, current.index);
                }
            }
        }
        loading = false;
    }

    public void SetPower(int type, int index, bool selected = false)
    {
        this.type = type;
        this.index = index;
        // Only pickable powers sync Selected here; while loading, that sync skips the slot search.
        if (Selected != selected && canBeChoose) { Selected = selected; }
        OnValidate();
    }

    public void ToggleSelect()
    {
        // Flips the selection, then plays the click through the Sounds-tagged AudioSource when a
        // clip is assigned.
        Selected = !Selected;
        if (buttonClick != null)
        {
            AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            sounds.PlayOneShot(buttonClick, sounds.volume);
        }
    }

    public void Select() {
        Selected = true;
    }

    /// <summary>
    /// Besides the SetPower call, Unity also runs OnValidate in the editor when serialized values
    /// change.
    /// </summary>
    private void OnValidate() {
        switch (type)
        {
            case -1:
                image.sprite = plus;
                break;
            case 0:
                image.sprite = sprites.bomb;
                break;
            case 1:
                image.sprite = sprites.hammer;
                break;
            case 2:
                image.sprite = sprites.saw;
                break;
            case 3:
                image.sprite = sprites.slingshot;
                break;
            case 4:
                image.sprite = sprites.spectrum;
                break;
            case 5:
                image.sprite = sprites.tornado;
                break;
            // Any type outside -1 to 5 shows the wand.
            default:
                image.sprite = sprites.wand;
                break;
        }
        // A real power with index 0 is greyed out and its button disabled, and it shows 0 even
        // when selected.
        if (index == 0 && type != -1)
        {
            bgImage.gameObject.GetComponent<Button>().interactable = false;
            image.color = new Color32(145, 145, 145, 255); /*  do it if index = 0 */
            indexText.text = "0";
        }
        else
        {
            // Colour and interactable are restored only when the colour is not already white.
            if (image.color != new Color32(255, 255, 255, 255)) { bgImage.gameObject.GetComponent<Button>().interactable = true; image.color = new Color32(255, 255, 255, 255); }
            if (selected && canBeChoose)
            {
                indexText.text = "";
            }
            else if (index < 100)
            {
                // Below 100 the number is shown at font size 50; the size is written only when it
                // differs.
                if (indexText.fontSize != 50)
                {
                    indexText.fontSize = 50;
                }
                indexText.text = index.ToString();
            }
            else
            {
                if (indexText.fontSize != 40)
                {
                    indexText.fontSize = 40;
                }
                // From 100 up the badge reads 99+ at font size 40, so an index of 150 shows as
                // 99+.
                indexText.text = "99+";
            }
        } 
        
    }

    /// <summary>
    /// Background sprites for the idle and chosen states, swapped by the Selected setter.
    /// </summary>
    [System.Serializable]
    public struct BgSprts
    {
        public Sprite idle, choosen;
    }
}
