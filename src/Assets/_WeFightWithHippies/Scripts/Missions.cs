/*
 * Builds random missions for the mission slots and keeps slots 0 and 1 from sharing a collect
 * colour. On Awake it asks the SaveData on the object tagged "Data" to load saved missions.
 * CreateMission fills one Mission slot with values picked from the serialized MissionData tables
 * and hands them to that Mission's SetMission, which also saves them.
 */
using UnityEngine;
using TMPro;

public class Missions : MonoBehaviour
{
    [SerializeField]
    private Sprite[] sprts;

    [SerializeField]
    private MissionData collectMissionData;
    [SerializeField]
    private MissionData clearMissionData;
    [SerializeField]
    private MissionData dailyMissionData;

    /// <summary>
    /// target, coinsRewart and xpRewart are read at one shared random index, so each array needs at
    /// least as many entries as target.
    /// </summary>
    [System.Serializable]
    public struct MissionData
    {
        public int[] target;
        public int[] coinsRewart;
        public int[] xpRewart;
    }

    [SerializeField]
    private MissionArray missions;

    [System.Serializable]
    public struct MissionArray
    {
        public Mission[] missions;
    }

    private void Awake()
    {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().LoadMissions();
    }

    public void CreateMission(int type, int posInArray)
    {
        int random = 0;
        int rndValue = 0;
        switch (type)
        {
            case 0:
                do
                {
                    // Random.Range with ints excludes the upper bound, giving 1 to 7, the colour
                    // subtypes; sprts[random-1] then maps them to sprites 0 to 6.
                    random = Random.Range(1, 8);
                }while (isMissionSubTypeUncorrent(random, posInArray));
                rndValue = Random.Range(0, collectMissionData.target.Length);
                missions.missions[posInArray].SetMission((int)Mission.TypeOfMission.Collect, random, sprts[random-1], 
                    collectMissionData.target[rndValue], 0, collectMissionData.coinsRewart[rndValue], 
                    collectMissionData.xpRewart[rndValue], posInArray);
                break;
            case 1:
                random = Random.Range(0, clearMissionData.target.Length);
                missions.missions[posInArray].SetMission((int)Mission.TypeOfMission.Clear, (int)Mission.SubTypeOfMission.Level, sprts[7],
                    clearMissionData.target[random], 0, clearMissionData.coinsRewart[random],
                    clearMissionData.xpRewart[random], posInArray);
                break;
            case 2:
                missions.missions[posInArray].SetMission((int)Mission.TypeOfMission.Daily, (int)Mission.SubTypeOfMission.Login, sprts[8],
                    dailyMissionData.target[0], 1, dailyMissionData.coinsRewart[0],
                    dailyMissionData.xpRewart[0], posInArray);
                break;
        }
    }

    /// <summary>
    /// Slot 0 is compared with slot 1's subtype and slot 1 with slot 0's; a match returns true so
    /// CreateMission draws again, e.g. slot 1 holding 3 makes slot 0 redraw any 3.
    /// </summary>
    private bool isMissionSubTypeUncorrent(int index, int position)
    {
        if (position == 0)
        {
            if ((int)missions.missions[1].GetMissionData().subType != index)
                return false;
        }
        else if (position == 1)
        {
            if ((int)missions.missions[0].GetMissionData().subType != index)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Mission passes subType minus 1, so Level (8) reads sprts[7] and Login (9) reads sprts[8],
    /// the sprites CreateMission assigns to those types.
    /// </summary>
    public Sprite GetSpriteByIndex(int index)
    {
        return sprts[index];
    }
}
