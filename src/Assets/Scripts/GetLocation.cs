/*
 * Fills the TMP_Text on this object with a string looked up by id from the Location component on
 * the object tagged "Localisation", passing X and Y along with it. OnEnable finds that Location
 * and applies the serialized id. The public setters store a new id, and SetText also stores new X
 * and Y, then apply it again. Reload reapplies the current values. Each public method finds the
 * Location itself while it is still null, so they also work before OnEnable has run. GetTranslate
 * only returns the looked-up string and leaves the text unchanged.
 */
using UnityEngine;
using TMPro;

public class GetLocation : MonoBehaviour
{
    Location location;
    [SerializeField] string id;
    [SerializeField] string X;
    [SerializeField] string Y;

    private void OnEnable()
    {
        location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        // An empty id skips the lookup, but the Location found above stays cached for later calls.
        if (id == "")
        {
            return;
        }
        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
    }
    public void SetText(string ID, string X = "", string Y = "")
    {   
        if(location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        id = ID;
        this.X = X;
        this.Y = Y;
        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
    }
    /// <summary>
    /// Keeps whatever X and Y were stored before; only the id changes.
    /// </summary>
    public void SetAndAddText(string ID, string addToEnd)
    {
        if (location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        id = ID;
        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
        // The suffix is not stored, so a later Reload or SetTextByID writes the looked-up text
        // without it.
        GetComponent<TMP_Text>().text += addToEnd;
    }
    public void SetTextByID(string ID)
    {
        if (location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        id = ID;
        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);

    }

    public string GetTranslate(string id)
    {
        if (location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }

        return location.GetStringWithID(id);
    }
    public void Reload()
    {
        if (location == null)
        {
            location = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>();
        }
        location.GetStringWithID(GetComponent<TMP_Text>(), id, X, Y);
    }
}
