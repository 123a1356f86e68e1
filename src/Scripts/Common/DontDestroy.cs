/*
 * Keeps this object across scene loads, and destroys it when another "Data"-tagged object already
 * exists.
 */
using UnityEngine;

public class DontDestroy : MonoBehaviour
{

    private void Awake()
    {
        if (GameObject.FindGameObjectsWithTag("Data").Length > 1) { Destroy(gameObject); }

        DontDestroyOnLoad(gameObject); 
    }

}
