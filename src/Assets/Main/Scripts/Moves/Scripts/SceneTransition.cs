/*
 * Fades a full-screen canvas group out when the scene starts, and fades it back in before loading
 * another scene, playing one transition sound for each direction. SetSceneToOpen starts the
 * fade-in. Update drives both fades frame by frame and loads the scene only once the screen is
 * almost fully covered.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransition : MonoBehaviour
{
    [SerializeField] private float smoothTime = 0.33f;

    [SerializeField] private CanvasGroup cg;

    private string sceneName = "";
    private float velocityOpen;
    private float velocityClose;
    private bool hasToOpen;
    private bool hasToClose;

    [SerializeField] private AudioClip[] transitionClips;

    [SerializeField] private bool playOnClose = true;
    private void Awake()
    {
        cg.alpha = 1;
        hasToClose = true;
        if (playOnClose)
        {
            AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            audio.PlayOneShot(transitionClips[0], audio.volume);
        }

    }
    private void Update()
    {
        if (hasToOpen)
        {
            // Each fade keeps its own SmoothDamp velocity, so the two eases never share state.
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1, ref velocityOpen, smoothTime);
            if (cg.alpha > 0.99f)
            {
                hasToOpen = false;
                SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
            }
        }

        if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0, ref velocityClose, smoothTime);
            if (cg.alpha < 0.01f)
            {
                hasToClose = false;
                cg.alpha = 0;
                // Input passes through the canvas again only once the fade-out has finished; Open
                // turns blocking back on for the fade-in.
                cg.blocksRaycasts = false;
            }
        }
    }

    private void Open()
    {
        hasToOpen = true;
        cg.blocksRaycasts = true;
        AudioSource audio = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
        audio.PlayOneShot(transitionClips[1], audio.volume);
    }

    public void SetSceneToOpen(string scene, bool openNow = false)
    {
        sceneName = scene;

        // openNow skips both the fade and the open sound.
        if (openNow)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
        else
        {
            Open();
        }
    }
}
