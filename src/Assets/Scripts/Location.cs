/*
 * Serves translated strings for seven languages from a JSON asset, choosing the language by an
 * integer index. The asset is parsed on Awake and on OnValidate, and the lookups parse it again if
 * the word list is empty. SetLanguageBySystem and SetLanguage choose the index and store it
 * through SaveData on the Data-tagged object. The two GetStringWithID overloads find an entry by
 * id and fill in the [X] and [Y] placeholders.
 */
using UnityEngine;
using TMPro;

public class Location : MonoBehaviour
{
    [SerializeField] TextAsset locales;
    [SerializeField] LangData langData;
    /// <summary>
    /// Language index: 0 en, 1 de, 2 es, 3 fr, 4 it, 5 br, 6 ru, matching the Word fields.
    /// </summary>
    [SerializeField] int currentLocation;

    private void Awake()
    {
        langData = JsonUtility.FromJson<LangData>(locales.text);
    }

    public void SetLanguageBySystem()
    {
        // Ukrainian shares index 6 with Russian, Portuguese uses the br text, and any unlisted
        // language falls back to 0.
        if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            currentLocation = 2;
        }
        else if (Application.systemLanguage == SystemLanguage.German)
        {
            currentLocation = 1;
        }
        else if (Application.systemLanguage == SystemLanguage.Italian)
        {
            currentLocation = 4;
        }
        else if (Application.systemLanguage == SystemLanguage.French)
        {
            currentLocation = 3;
        }
        else if (Application.systemLanguage == SystemLanguage.Russian || Application.systemLanguage == SystemLanguage.Ukrainian)
        {
            currentLocation = 6;
        }
        else if (Application.systemLanguage == SystemLanguage.Portuguese)
        {
            currentLocation = 5;
        }
        else
        {
            currentLocation = 0;
        }

        // A stored 0 is treated as not yet chosen, so the detected index is saved; any other
        // stored index overrides the device language. A saved choice of 0 is therefore replaced by
        // the detected index on each call.
        if(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLanguage() == 0)
        {
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetLanguage(currentLocation);
        }
        else
        {
            currentLocation = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetLanguage();
        }
        
    }
    public void SetLanguage(int langId)
    {
        currentLocation = langId;
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetLanguage(currentLocation);
    }

    /// <summary>
    /// Scans the whole list without stopping, so when an id occurs twice the last entry wins. An
    /// unknown id leaves the text as it was. An index outside 0 to 6 sets no string but still
    /// applies the placeholders to the existing text.
    /// </summary>
    public void GetStringWithID(TMP_Text text, string id, string X = "", string Y = "")
    {
        if (langData.stringresources.strings.word.Length == 0)
        {
            langData = JsonUtility.FromJson<LangData>(locales.text);
        }
        foreach (Word word in langData.stringresources.strings.word)
        {

            if (word.id == id)
            {
                switch (currentLocation)
                {
                    case 0:
                        text.text = word.en;
                        break;
                    case 1:
                        text.text = word.de;
                        break;
                    case 2:
                        text.text = word.es;
                        break;
                    case 3:
                        text.text = word.fr;
                        break;
                    case 4:
                        text.text = word.it;
                        break;
                    case 5:
                        text.text = word.br;
                        break;
                    case 6:
                        text.text = word.ru;
                        break;
                }
                // Empty arguments skip substitution, so an unfilled [X] or [Y] stays visible;
                // "Level [X]" with X = "5" gives "Level 5".
                if (X != "")
                {
                    text.text = text.text.Replace("[X]", X);
                }
                if (Y != "")
                {
                    text.text = text.text.Replace("[Y]", Y);
                }
            }
        }
    }
    /// <summary>
    /// Unlike the overload above, returns the first match; an unknown id, or an index outside 0 to
    /// 6, yields an empty string.
    /// </summary>
    public string GetStringWithID(string id, string X = "", string Y = "")
    {
        if (langData.stringresources.strings.word.Length == 0)
        {
            langData = JsonUtility.FromJson<LangData>(locales.text);
        }
        foreach (Word word in langData.stringresources.strings.word)
        {

            if (word.id == id)
            {
                string returnString = "";
                switch (currentLocation)
                {
                    case 0:
                        returnString = word.en;
                        break;
                    case 1:
                        returnString = word.de;
                        break;
                    case 2:
                        returnString = word.es;
                        break;
                    case 3:
                        returnString = word.fr;
                        break;
                    case 4:
                        returnString = word.it;
                        break;
                    case 5:
                        returnString = word.br;
                        break;
                    case 6:
                        returnString = word.ru;
                        break;
                }
                if (X != "")
                {
                    returnString = returnString.Replace("[X]", X);
                }
                if (Y != "")
                {
                    returnString = returnString.Replace("[Y]", Y);
                }

                return returnString;
            }
        }
        return "";
    }

    /// <summary>
    /// The editor calls this when inspector values change, so swapping the asset takes effect
    /// without entering play mode.
    /// </summary>
    private void OnValidate()
    {
        langData = JsonUtility.FromJson<LangData>(locales.text);
    }

    [System.Serializable]
    public struct LangData
    {
        public Stringresources stringresources;
    }
    [System.Serializable]
    public struct Stringresources
    {
        public Strings strings;
    }

    [System.Serializable]
    public struct Strings
    {
        public Word[] word;
    }
    [System.Serializable]
    public struct Word
    {
        public string id;
        public string en;
        public string de;
        public string es;
        public string fr;
        public string it;
        public string br;
        public string ru;
    }

}
