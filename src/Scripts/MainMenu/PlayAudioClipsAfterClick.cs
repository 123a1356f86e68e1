/*
 * Each call plays numberOfClipsInClick randomly picked clips at once on the tagged Sounds source,
 * repeats allowed; zero or fewer plays nothing.
 */
using UnityEngine;

public class PlayAudioClipsAfterClick : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] clips;
    [SerializeField]
    private int numberOfClipsInClick;

    public void PlayAudio(){
        var source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        for(int i = 0; i < numberOfClipsInClick; i++)
        {
            source.PlayOneShot(clips[Random.Range(0, clips.Length)], source.volume);
        }
    }
}
