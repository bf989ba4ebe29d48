/*
 * Shows animated buttons above targets. Clicking one hands the stored prefab, target and button to
 * the caller's callback, then the shared static selector destroys every other registered button,
 * leaving the clicked one disabled and red. A static list lets all buttons be cleared at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommandoTargetHandler : MonoBehaviour {

	private static List<Transform> list_target_buttons = new List<Transform>();
	private static System.Action<Transform> selector;

	public Sprite[] sequence;

	private Transform target;
	private Button button;
	private System.Action<GameObject, Transform, Transform> on_click;
	private System.Action<Transform> on_select;
	private GameObject bunny_prefab;
	private Image image;

	private int frame = 0;
	private float frame_timer = 0;

	private void Awake(){
		image = transform.GetComponent<Image>();
		button = transform.GetComponent<Button>();

		button.onClick.AddListener(() => { 
			if(on_click != null){on_click(bunny_prefab, target, transform);}
			// Each live button's handler compares instance IDs and destroys itself if it isn't the
			// clicked one.
			selector(transform);
			// Blocks a second click from re-running the callback.
			button.onClick.RemoveAllListeners();
			button.interactable = false;
			image.color = Color.red;
		});

		on_select = (Transform select) => { 
			if(select.GetInstanceID() != transform.GetInstanceID()){
				Destroy(transform.gameObject);
			}
		};

		// Unsubscribed in OnDestroy so destroyed buttons drop out of later selections.
		selector += on_select;
		list_target_buttons.Add(transform);
	}

	private void Update(){
		if (GameUIController.Pause) {
			return;
		}

		frame_timer += Time.deltaTime;

		// With four sprites, frames show 0,1,2,3,0 about every 0.14 seconds; resetting discards
		// overshoot.
		if(frame_timer > 0.14f){
			frame_timer = 0;
			image.sprite = sequence[frame];
			frame++;
			if(frame >= sequence.Length){frame = 0;}
		}
	}

	private void OnDestroy(){
		selector -= on_select;
	}

	public void Setup(GameObject bunny_prefab, Transform target, System.Action<GameObject, Transform, Transform> on_click){
		this.target = target;
		this.on_click = on_click;
		this.bunny_prefab = bunny_prefab;

		transform.SetParent(target, false);
		transform.localPosition = new Vector2(0, 9);
	}

	public static void ClearTargetButtons(){
		// Skips buttons already destroyed, such as those removed by a selection.
		foreach(Transform tr in list_target_buttons){
			if(tr != null){Destroy(tr.gameObject);}
		}
		list_target_buttons.Clear();
	}

}
