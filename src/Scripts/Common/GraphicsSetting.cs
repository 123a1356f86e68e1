/*
 * Sets the sibling Canvas's scaleFactor from the screen height band and the width-to-height ratio.
 * OnEnable routes through OnValidate, so one lookup table serves both play mode and inspector
 * edits. GetCanvasScale reads the factor back. Both methods need a Canvas on the same GameObject.
 */
using UnityEngine;

public class GraphicsSetting : MonoBehaviour
{

    /// <summary>
    /// OnValidate is an editor callback, so calling it here also applies the table at runtime.
    /// </summary>
    private void OnEnable()
    {
        this.OnValidate();
    }

    /// <summary>
    /// Funkcja zwraca wartość scaleFactor canvas-a.
    /// </summary>
    public float GetCanvasScale()
    {
       return GetComponent<Canvas>().scaleFactor;
    }

    /// <summary>
    /// Funkcja ustawiająca wartość scaleFactor canvas-a w zależności od wielkości ekranu.
    /// </summary>
    private void OnValidate()
    {
        // The cast avoids integer division, so 1920x1080 gives about 1.778 and not 1.
        float gameScreenSize = (float)Screen.width / Screen.height;

        Canvas canvas = GetComponent<Canvas>();

        // Height bands are tested from smallest up, and the first bound not exceeded wins. Any
        // ratio with no matching branch, and any height above 1800, leaves scaleFactor unchanged.
        // For example, 1024x768 falls in the 820 band with ratio 1.333, which gives 0.65.
        if (Screen.height <= 540)
        {
            if (gameScreenSize < 1.78f)
            {
                /* 4:3 */
                canvas.scaleFactor = 0.5f;
            }
        }
        else if (Screen.height <= 720)
        {
            if (gameScreenSize < 1.78f)
            {
                /* 4:3 */
                canvas.scaleFactor = 0.7f;
            }
            else if(gameScreenSize > 2.15f && gameScreenSize <= 2.175f)
            {
                /* ~2.17:9 */
                canvas.scaleFactor = 0.8f;
            }
            else if(gameScreenSize > 2.175f)
            {
                /* >2.17:9 */
                canvas.scaleFactor = 0.7f;
            }
        }
        else if (Screen.height <= 820)
        {
            if (gameScreenSize < 1.78f)
            {
                /* 4:3 */
                canvas.scaleFactor = 0.65f;
            }
            else if (gameScreenSize > 2.75f)
            {
                /* 21.5:9 */
                canvas.scaleFactor = 1.15f;
            }
        }
        else if (Screen.height <= 1080)
        {
            // 16:9 has a ratio of about 1.778, which is below 1.78, so 1920x1080 takes this branch
            // and gets 1.
            if (gameScreenSize < 1.78f)
            {
                /* 4:3 */
                canvas.scaleFactor = 1f;
            }
            else if (gameScreenSize >= 2f && gameScreenSize < 2.12f)
            {
                /* 2:1 */
                canvas.scaleFactor = 1.05f;
            }
            else if (gameScreenSize >= 2.12f)
            {
                /*  >2:1 */
                canvas.scaleFactor = 1.08f;
            }
        }
        else if (Screen.height <= 1200)
        {
            // This band uses 1.65 instead, so 16:10 (1920x1200, ratio 1.6) gets 1.
            if (gameScreenSize < 1.65f)
            {
                /* 4:3 */
                canvas.scaleFactor = 1f;
            }
            else if (gameScreenSize > 2.15f)
            {
                /* 21.5:9 */
                canvas.scaleFactor = 1.3f;
            }
        }
        else if (Screen.height <= 1440)
        {
            if (gameScreenSize < 1.78f)
            {
                /* 4:3 */
                canvas.scaleFactor = 1.25f;
            }
            else if (gameScreenSize >= 2f)
            {
                /*  2:1 */
                canvas.scaleFactor = 1.4f;
            }
        }
        else if(Screen.height <= 1800)
        {
            if (gameScreenSize < 1.25f)
            {
                canvas.scaleFactor = 1.16f;
            }
        }
    }

}
