/*
 * Holds sprite sequences set in the inspector, each with block, neutral, selected and pressed
 * arrays.
 */
using UnityEngine;

public class SpriteData : MonoBehaviour {

    [System.Serializable]
    public struct SpriteSequence {
        public Sprite[] block;
        public Sprite[] neutral;
        public Sprite[] selected;
        public Sprite[] pressed;
    }

    public SpriteSequence[] sequence;
}
