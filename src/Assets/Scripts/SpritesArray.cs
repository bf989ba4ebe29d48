/*
 * Holds a sprite list, assigned in the inspector, for other scripts to read.
 */
using UnityEngine;

public class SpritesArray : MonoBehaviour {
    public Sprite[] sprites;
}
