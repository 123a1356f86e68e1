/*
 * Switches a serialized AudioSource to a new clip and restarts it; passing null restarts whatever
 * clip is already assigned.
 */
using UnityEngine;

public class Audio : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;

    public void PlayInLoop(AudioClip ac = null)
    {
        if (ac == audioSource.clip) return;

        if (ac != null) { audioSource.clip = ac; }
        
        audioSource.Stop();
        audioSource.Play(); 
    }

}
