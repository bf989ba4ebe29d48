/*
 * Holds inspector-assigned audio clips, prefabs and sprite frame sequences as plain serialized
 * data.
 */
using System;
using UnityEngine;

public class CharAssetManager : MonoBehaviour
{
    public AudioClip[] audioClips;
    public GameObject[] gameObjects;
    public SpriteSequence[] sequence;

    [Serializable]
    public struct SpriteSequence

    {
        public Sprite[] sprites;
    }
}
