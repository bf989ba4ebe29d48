/*
 * Drives a tip arrow that bobs sideways, with its fade set through Visibility. Awake caches the
 * child named "image" and its start position, then hides the object. While the object is active,
 * Update moves the child's x between its start and 20 units to the right.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;

public class TipModulArrow : MonoBehaviour, TipControl
{


	private float timer_delay_arrow = 0;
	private float anim_timer_arrow = 0;
	private float anim_timer_arrow_color = 0;

	RectTransform rt_image_arrow;
	Vector2 arrow_anchored_position;
	
	Image image_arrow;

	// Use this for initialization
	void Awake()
	{
		// Requires a child named "image" with a RectTransform and an Image. Otherwise the
		// following lines throw.
		rt_image_arrow = transform.Find("image") as RectTransform;
		image_arrow = rt_image_arrow.GetComponent<Image>();
		arrow_anchored_position = rt_image_arrow.anchoredPosition;
		// Starting at zero deactivates the object, so Update does not run until Visibility gets a
		// positive value.
		Visibility(0f);
	}

	// Update is called once per frame
	void Update()
	{
		// The phase advances 0.76 × PI2 per second and wraps at PI2, so one cycle takes about 1.32
		// seconds.
		anim_timer_arrow += Time.deltaTime * TipModul.PI2 * 0.76f;
		if (anim_timer_arrow > TipModul.PI2)
		{
			anim_timer_arrow -= TipModul.PI2;
		}
		
		// Sine + 1 lies in 0 to 2, so the offset runs from 0 to 20 and the arrow never moves left
		// of its start x.
		float offset = (Mathf.Sin(anim_timer_arrow) + 1f) * 10f;
		rt_image_arrow.anchoredPosition = new Vector2(arrow_anchored_position.x + offset, rt_image_arrow.anchoredPosition.y);
	}

	/// <summary>
	/// Values at or below 0 deactivate the object. Positive values reactivate it, and the alpha is
	/// clamped to 1. For example, 0.5 gives a half-transparent white arrow, and 3 gives full
	/// opacity.
	/// </summary>
	public void Visibility(float value)
	{
		if (value <= 0f)
		{
			value = 0f;
			if(transform.gameObject.activeSelf){
				transform.gameObject.SetActive(false);
			}
		}
		else
		{
			if(!transform.gameObject.activeSelf){
				transform.gameObject.SetActive(true);
			}
		}
		if (value > 1f)
		{
			value = 1f;
		}
		Color color = Color.white;
		color.a = value;
		image_arrow.color = color;
    }
}
