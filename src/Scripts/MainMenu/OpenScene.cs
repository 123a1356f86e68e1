/*
 * Button handlers: one passes a scene name to the tagged Transition object's SceneTransition and
 * plays an optional click sound, the other passes a shop state index to SaveData.
 */
using UnityEngine;

public class OpenScene : MonoBehaviour
{
    [SerializeField] private AudioClip buttonClick;
    
    public void OpenSceneByName(string sceneName){
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen(sceneName, false);
        if (buttonClick != null) {
            var source = GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>();
            source.PlayOneShot(buttonClick, source.volume);
        }
    }

    public void ChangeShopType(int i){
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetShopState(i);
    }
}
