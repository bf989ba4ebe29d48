using System.Collections.Generic;
using UnityEngine;

// The Tesla vampire's lightning line: a jagged bolt from StartPosition to EndPosition (world),
// made anew every few hundredths of a second while ManualMode is off; nothing is drawn in ManualMode.
public class LightningBoltScript : MonoBehaviour {

	public Vector3 StartPosition;
	public Vector3 EndPosition;
	public bool ManualMode = true;

	private static readonly int generations = 5;			// times each segment is split in two
	private static readonly float chaos_factor = 0.15f;		// side offset of the first split, part of the length
	private static readonly float duration = 0.05f;			// seconds one bolt shape stays

	private List<Vector3> points = new List<Vector3>();	// the bolt's line, what a line renderer draws
	private float timer = 0;

	void Update() {

		if (ManualMode) {
			points.Clear();
			timer = 0;
			return;
		}

		timer -= Time.deltaTime;
		if (timer <= 0) {
			timer = duration;
			Generate();
		}
	}

	private void Generate() {

		points.Clear();
		points.Add(StartPosition);
		points.Add(EndPosition);

		Vector3 direction = EndPosition - StartPosition;
		float offset = direction.magnitude * chaos_factor;

		for (int g = 0; g < generations; g++) {
			List<Vector3> split = new List<Vector3>();
			for (int i = 0; i < points.Count - 1; i++) {
				Vector3 a = points[i];
				Vector3 b = points[i + 1];
				Vector3 segment = b - a;
				Vector3 side = new Vector3(-segment.y, segment.x, 0).normalized;
				Vector3 middle = (a + b) * 0.5f + side * ((Random.value * 2f - 1f) * offset);
				split.Add(a);
				split.Add(middle);
			}
			split.Add(points[points.Count - 1]);
			points = split;
			offset *= 0.5f;
		}
	}
}
