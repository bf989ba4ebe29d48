using UnityEngine;

// The Recruiter's conversion effect over a bear turning into a Deserter:
// plays its particle systems once and removes itself when the conversion is over.
public class RecruitController : MonoBehaviour
{
	// the bear fades out in 0.5 s, the Deserter stands 0.5 s (VampireC2Recruiter.Metamorphose)
	private static readonly float duration = 1f;

	public void Play()
	{
		// Children included, so every particle system under this object starts together.
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
		{
			ps.Play();
		}
		Destroy(gameObject, duration);
	}
}
