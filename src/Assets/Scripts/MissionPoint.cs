using UnityEngine;

public class MissionPoint : MonoBehaviour
{
    [SerializeField] private Animator point;
    // Start is called before the first frame update
    void Start()
    {
        point.gameObject.SetActive(GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().IsAnyMissionComplete());
        if (point.gameObject.activeInHierarchy)
        {
            point.Play("Idle");
        }
    }
}
