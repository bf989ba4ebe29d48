// Stand-in for the "Lightning Bolt" effect asset by Digital Ruby, which the Tesla vampire's prefab carries: the bolt is
// rendering, not rebuilt; this holds only the fields the game sets and draws nothing.
using UnityEngine;

public class LightningBoltScript : MonoBehaviour
{
    public Vector3 StartPosition;
    public Vector3 EndPosition;
    public bool ManualMode = true;
}
