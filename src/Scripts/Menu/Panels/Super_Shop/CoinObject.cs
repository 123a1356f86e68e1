/*
 * Animates a reward coin toward the object tagged "Coins". After a delay it plays a random coin
 * sound, adds its value to the saved coin total and destroys itself. Nothing happens until SetCoin
 * sets the target and starts the delayed payout.
 */
using System.Collections;
using UnityEngine;

public class CoinObject : MonoBehaviour
{
    [SerializeField]
    private int coinValue;
    private Vector3 velocity = Vector3.zero;

    [SerializeField]
    private float smoothTime;
    [SerializeField]
    private bool canGo;
    [SerializeField]
    private Vector3 endPos;

    [SerializeField]
    private AudioClip[] coinClips;

    private void Update()
    {
        // A zero endPos counts as unset, so the coin stays still until SetCoin gives it a target.
        if(canGo && endPos != Vector3.zero)
        {
            this.transform.position = Vector3.SmoothDamp(this.transform.position, endPos, ref velocity, smoothTime);
        }
    }

    /// <summary>
    /// Ustawia obiekt: skąd i dokąd ma swoje poruszanie.
    /// </summary>
    public void SetCoin(int value, float time, float timeDiff = 0.35f)
    {
        endPos = GameObject.FindGameObjectWithTag("Coins").transform.position;
        coinValue = value;
        smoothTime = time;
        canGo = true;
        StartCoroutine(DestroyAfter(time, timeDiff));
    }

    private IEnumerator DestroyAfter(float time, float timeDiff)
    {
        yield return new WaitForSeconds(time + timeDiff);

        AudioSource s = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        // The integer Random.Range excludes its upper bound, so any index it returns is inside
        // coinClips.
        s.PlayOneShot(coinClips[Random.Range(0, coinClips.Length)], s.volume);

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value += coinValue;

        Destroy(gameObject);
    }

}
