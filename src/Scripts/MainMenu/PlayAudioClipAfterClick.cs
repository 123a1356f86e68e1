/*
 * Plays the given clip once on the tagged Sounds AudioSource, at that source's volume.
 */
using UnityEngine;

public class PlayAudioClipAfterClick : MonoBehaviour
{
    public void PlayAudio(AudioClip clip){
        var source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        source.PlayOneShot(clip, source.volume);
    }
}
