/*
 * At Start, replaces the content of its Text component with the localized string named by
 * StringName, and skips this if either one is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLanguage : MonoBehaviour {

	public string StringName;

	private Text text;

	void Start() {
		text = transform.GetComponent<Text>();
		if (text == null || StringName ==null) return;
		text.text = UiLanguage.getText(StringName);
	}
}
