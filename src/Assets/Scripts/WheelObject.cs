/*
 * Holds only a serializable nested struct of seven sprite fields for the inspector to fill; the
 * component has no behaviour of its own.
 */
using UnityEngine;

public class WheelObject : MonoBehaviour
{
    [System.Serializable]
    public struct ObjSprts
    {
        public Sprite bomb;
        public Sprite hammer;
        public Sprite saw;
        public Sprite slingshot;
        public Sprite spectrum;
        public Sprite tornado;
        public Sprite wand;
    }
}
