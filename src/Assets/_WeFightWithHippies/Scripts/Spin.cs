/*
 * Shows seconds as h:mm:ss with hours not wrapped at 24, so 3725 shows as 1:02:05, and hides its
 * own object once the time is zero or less.
 */
using TMPro;
using UnityEngine;

public class Spin : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;

    public void PrintTime(int time)
    {
        if (time <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        System.TimeSpan span = System.TimeSpan.FromSeconds(time);
        text.text = ((int)span.TotalHours).ToString() + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
    }
}
