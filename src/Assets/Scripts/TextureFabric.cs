/*
 * Holds four sprite arrays assigned in the inspector: BearMaceIdle, BearMaceAttack, BearMaceWalk
 * and BearMaceDie. Awake and Update are empty.
 */
using UnityEngine;

public class TextureFabric : MonoBehaviour {

	[SerializeField]
	public Sprite[] BearMaceIdle;

	[SerializeField]
	public Sprite[] BearMaceAttack;

	[SerializeField]
	public Sprite[] BearMaceWalk;

	[SerializeField]
	public Sprite[] BearMaceDie;

    void Awake () {
	}

	void Update () {}
}
