/*
 * Shares a bundled picture with a text message through the Android share chooser. Share starts the
 * ShareAndroid coroutine on the given MonoBehaviour unless one is already running. The coroutine
 * copies the image to persistent storage through SavePng, builds an ACTION_SEND intent with
 * subject, text and a file URI, and launches it from Unity's current activity.
 */
using System.Collections;
using System.IO;

using UnityEngine;

public class NativeShare
{
	public string subject = "Bears vs Vampires";
	public string ShareMessage = "For more details please visit: http://www.gamestudio.example/";
	public string url = "http://www.gamestudio.example/";

	bool isProcessing;
	MonoBehaviour mono;
	public NativeShare(MonoBehaviour mono) {
		this.mono = mono;
	}

	public void Share() {

		// isProcessing stays set until the chooser has been launched, so taps during the
		// one-second wait are ignored.
		if (!isProcessing)
			mono.StartCoroutine (ShareAndroid (ShareMessage, subject));
		
	}

	public IEnumerator ShareAndroid(string body, string subject) {
		isProcessing = true;
		yield return new WaitForEndOfFrame ();

		string destination = SavePng ();
		yield return new WaitForSeconds (1f);
		AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
		intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));

		intentObject.Call<AndroidJavaObject> ("setType", "image/jpg");
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_SUBJECT"), subject);
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_TEXT"), body);

		AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
		// The stream extra points at the copied file, as a file URI built from the path SavePng
		// returned.
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file://" + destination);

		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_STREAM"), uriObject);

		using (AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {

			using (AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity")) {

				AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject> ("createChooser", intentObject, "Share Bears vs Vampires");
				currentActivity.Call ("startActivity", chooser);
			}
		}

		isProcessing = false;
		yield return null;
	}

	string SavePng() {
		string path = Path.Combine (Application.persistentDataPath, "share.jpg");
		// The resource is copied only when share.jpg is missing, so later shares reuse the
		// existing file.
		if (!File.Exists (path)) {
			TextAsset image = Resources.Load ("share") as TextAsset;

			File.WriteAllBytes (path, image.bytes);
			Debug.Log (path);
		}
		return path;
	}

}
