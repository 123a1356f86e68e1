/*
 * Records an open or close request in protected flags and plays a transition clip through the
 * AudioSource on the object tagged Sounds, clip 0 on Close and clip 1 on Open.
 */
using UnityEngine;

public class Panel : MonoBehaviour
{
    [SerializeField] protected CanvasGroup background, panel;
    public float smoothTime = 1f;
    protected float fVelocity;
    protected bool hasToOpen, hasToClose;
    [SerializeField] protected AudioClip[] transitionClips;

    public void Close() 
    {
        hasToOpen = false;
        hasToClose = true;
        AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        sounds.PlayOneShot(transitionClips[0], sounds.volume);
    }

    public void Open()
    {
        hasToOpen = true;
        hasToClose = false;
        AudioSource sounds = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        sounds.PlayOneShot(transitionClips[1], sounds.volume);
    }
}
