/*
 * Drives an orthographic 2D camera that stays inside a world band from x -50 to 50 and between a
 * bottom margin and a top limit. Update picks one of three modes each frame: an eased animated
 * move started by the Move overloads, horizontal following of a target, or touch panning and pinch
 * zooming. Every mode ends by clamping the camera back inside the band. Move ignores new requests
 * until the current animation finishes.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{

	public const float z_offset = -10f;
	private const float bottom_panel_size = 0.323385f;

	private Camera main_camera;
	public Transform target;
	private Vector2 camera_point;
	private Vector2 touch_point;
	private Vector2 mouse_position;
	private Vector2 delta;
	private Vector2 vec_t1;
	private Vector2 vec_t2;
	private Vector2 direction;
	private Vector2 start_pos;

	private float max_size;
	private float min_size;

	/// <summary>
	/// Half the world width; also the angular speed scale for animated moves.
	/// </summary>
	private const float horizontal_offset = 50f; // - мир
	private const float default_orthographic_size = 10f;
	private const float min_orthographic_size = 10f;
	private float top_offset;
	private float screen_height_half;
	private float w_half;
	private float h_half;
	private float angle_rad;
	private float move_distance;
	private float time;
	private float orthographic_size;
	private float start_size;
	private float start_orthographic_size;
	private float delta_size;
	/// <summary>
	/// Radians of easing angle advanced per unscaled second.
	/// </summary>
	private float time_ratio = 1;

	private bool move;
	private bool t1;
	private bool t2;
	private bool save_start_dist;
	private bool down;

	GUIStyle style;

	public static bool fight=false;

	void Awake ()
	{
		main_camera = GetComponent<Camera>();
		screen_height_half = Screen.height/2f;
		
		// At max_size the view is exactly 100 units wide; with aspect 2 this gives 25.
		max_size = horizontal_offset/main_camera.aspect;
		min_size = min_orthographic_size;
		main_camera.orthographicSize = start_orthographic_size = min_orthographic_size;
		// Example with aspect 2: 50 - 50*0.323385 ≈ 33.83.
		top_offset = max_size*2f - max_size*2*bottom_panel_size;
		camera_point = new Vector2();
		touch_point = new Vector2();
		delta = new Vector2();

		updateWH();
	}

	// Начало уровня
	public void startStage()
	{
		// Jumps to the right edge, then animates to the left edge at the current size.
		Vector3 pos = transform.position;
		pos.x = horizontal_offset - w_half;
		transform.position = pos;
		Move(new Vector2(-horizontal_offset+w_half,0));
		fight=false;
	}

	void Update ()
	{
		if (move) {
			// Unscaled time keeps the animation running when Time.timeScale is 0.
			float delta_time = Time.unscaledDeltaTime;
			time +=delta_time;

			// The angle reaches PI after PI*move_distance/50 seconds: about 6.28 s for 100 units
			// and about 1.57 s for 25.
			angle_rad+=delta_time*time_ratio;
			if(angle_rad>=Mathf.PI)
			{
				angle_rad=Mathf.PI;
				move = false;
				time = 0;
				main_camera.orthographicSize = orthographic_size;
			}
			if(delta_size!=0)
			{
				// Zoom changes linearly with the angle, while position uses the cosine easing
				// below.
				main_camera.orthographicSize=start_orthographic_size+delta_size*angle_rad/Mathf.PI;
				updateWH();
			}

			// Eases from 0 to 1 with slow start and end; at angle PI/2 the value is 0.5.
			float value = 1f - (1f + Mathf.Cos(angle_rad))/2f;
			Vector3 pos = start_pos+direction*(move_distance * value);
			pos.z=z_offset;
			transform.position = pos;
			checkCameraBorder();
		} else if (target!= null) {
			Vector3 pos = main_camera.transform.position;
			pos.x=target.position.x;
			main_camera.transform.position=pos;
			checkCameraBorder();
		} else {
			updateTouch();
		}
	}

	// Тачи
	private void updateTouch()
	{
		if (Input.touchCount == 1) {
			var touch = Input.GetTouch (0);

			mouse_position = ScreenToWorldCoords(touch.position);
			// The first Moved frame records the finger and camera anchors. Later frames offset the
			// camera by the finger's travel from that anchor.
			if(touch.phase==TouchPhase.Moved)
			{
				if(!down)
				{
					touch_point = mouse_position;
					camera_point.x = main_camera.transform.position.x;
					camera_point.y = main_camera.transform.position.y;
					down = true;
				}
				delta.x = touch_point.x-mouse_position.x;
				delta.y = touch_point.y-mouse_position.y;
				main_camera.transform.position = new Vector3(camera_point.x+delta.x, camera_point.y+delta.y,z_offset);
			}

			updateWH();
			checkCameraBorder();

		} else if (Input.touchCount >1) {

				down = false;
				var touch1 = Input.GetTouch (0);
				var touch2 = Input.GetTouch (1);

				if(touch1.phase==TouchPhase.Moved && touch2.phase==TouchPhase.Moved)
				{
					vec_t1 = (Vector2)main_camera.ScreenToWorldPoint (touch1.position);
					vec_t2 = (Vector2)main_camera.ScreenToWorldPoint (touch2.position);
					if (!save_start_dist) {
						start_size = (vec_t1 - vec_t2).magnitude;
						start_orthographic_size = main_camera.orthographicSize;
						save_start_dist = true;
					} else {
						// Fingers spreading from distance 4 to 8 give k = 0.5, which halves the
						// size and zooms in.
						float k = start_size / (vec_t1 - vec_t2).magnitude;
						float size = main_camera.orthographicSize * k;
						if (size < min_size) {
							size = min_size;
							// After a clamp, the current distance becomes the new baseline so the
							// ratio restarts from 1.
							start_size = (vec_t1 - vec_t2).magnitude;
						
					} else if (size > max_size) {
							size = max_size;
							start_size = (vec_t1 - vec_t2).magnitude;
						
					}

					main_camera.orthographicSize = size;
					updateWH();
					checkCameraBorder();
				}
			}
			else
			{
				// Until both fingers move, the baseline keeps being refreshed.
				vec_t1 = (Vector2)main_camera.ScreenToWorldPoint (touch1.position);
				vec_t2 = (Vector2)main_camera.ScreenToWorldPoint (touch2.position);
				start_size = (vec_t1 - vec_t2).magnitude;
				start_orthographic_size = main_camera.orthographicSize;
			}
		}else {
			// With no touches, all gesture state is cleared so the next gesture re-anchors.
			t1 = false;
			t2 = false;
			save_start_dist = false;
			down = false;
		}
	}

	private void updateMouse()
	{
		if (Input.GetMouseButton (0)) {
			mouse_position = ScreenToWorldCoords(Input.mousePosition);
			if(!down)
			{
				touch_point = mouse_position;
				camera_point.x = main_camera.transform.position.x;
				camera_point.y = main_camera.transform.position.y;
				down = true;
			}
			delta.y = touch_point.y-mouse_position.y;
			delta.x = touch_point.x-mouse_position.x;
			main_camera.transform.position = new Vector3(camera_point.x+delta.x, camera_point.y+delta.y,z_offset);
			updateWH();
		} else {
			down = false;
			save_start_dist = false;
		}
		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel!= 0) {
			// Scrolling up makes the size smaller, zooming in, at 3 units per wheel step.
			wheel*=-3;
			float size = main_camera.orthographicSize + wheel;
			
			if (size < min_size) {
				size = min_size;
				start_size = (vec_t1 - vec_t2).magnitude;
			} else if (size > max_size) {
				size = max_size;
				start_size = (vec_t1 - vec_t2).magnitude;
			}
			main_camera.orthographicSize = size;
			updateWH();
		}
		checkCameraBorder();
	}

	private void checkCameraBorder()
	{
		Vector3 pos = main_camera.transform.position;
		if(pos.x-w_half < -horizontal_offset)
		{
			pos.x = -horizontal_offset+w_half;
		}
		if(pos.x+w_half > horizontal_offset)
		{
			pos.x = horizontal_offset-w_half;
		}
		float bottom_offset = main_camera.orthographicSize*bottom_panel_size;
		// When zoomed out past the minimum, y may move freely between the margins. At the minimum
		// it is pinned: with size 10, y = 10 - 3.23 = 6.77.
		if (main_camera.orthographicSize > min_orthographic_size) {
			if (pos.y + h_half > top_offset) {
				pos.y = top_offset - h_half;
			}
			if (pos.y - h_half < -bottom_offset) {
				pos.y = -bottom_offset + h_half;
			}
		}
        else
        {
            pos.y = -bottom_offset + h_half;
        }
		main_camera.transform.position=pos;
	}

	private Vector2 ScreenToWorldCoords(Vector3 input)
	{
		// Gives world units per pixel, for example 10/540 ≈ 0.0185 on a 1080-pixel-high screen. No
		// camera offset is applied, so only differences between results are meaningful.
		float size = main_camera.orthographicSize / screen_height_half;
		return new Vector2(input.x*size, input.y*size);
	}

	private void updateWH()
	{
		w_half = main_camera.orthographicSize*main_camera.aspect;
		h_half = main_camera.orthographicSize;
	}

	/// <summary>
	/// Animates to the target at the current size; afterwards Update follows it.
	/// </summary>
	public void Move(Transform target)
	{
		this.target = target;
		if (target != null) {
			Move ((Vector2)target.position, main_camera.orthographicSize);
		}
	}

	/// <summary>
	/// Clears any target so the camera stays where the move ends.
	/// </summary>
	public void Move(Vector2 position)
	{
		target = null;
		Move (position, main_camera.orthographicSize);
	}

	public void Move(Vector2 position, float size)
	{
		// Requests made during an animation are dropped, not queued.
		if (move) return;
		move = true;
		if (size > max_size) {
			size = max_size;
		}
		if (size < min_size){
			size = min_size;
		}
		orthographic_size = size;
		// The destination is clamped using the final size, not the current one.
		position = checkBorder (position, orthographic_size);
		start_pos = transform.position;
		Vector2 move_direction = position - start_pos;
		move_distance = move_direction.magnitude;
		direction = move_direction.normalized;
		// Makes the duration grow with distance.
		time_ratio = horizontal_offset/move_distance;
		angle_rad = 0;
		delta_size = orthographic_size - main_camera.orthographicSize;
		start_orthographic_size = main_camera.orthographicSize;
	}

	/// <summary>
	/// Uses the same limits as checkCameraBorder, but always applies both vertical bounds for the
	/// given size.
	/// </summary>
	private Vector2 checkBorder(Vector2 vector, float size)
	{
		float width = size * main_camera.aspect;
		float height = size;
		if (vector.x - width < -horizontal_offset) {
			vector.x = -horizontal_offset+width;
		}
		if(vector.x + width > horizontal_offset)
		{
			vector.x = horizontal_offset-width;
		}
		if (vector.y + height > top_offset) {
			vector.y = top_offset - height;
		}
		float bottom_offset = size * bottom_panel_size;
		// This runs after the top check, so the bottom margin wins if both limits conflict.
		if (vector.y - height < -bottom_offset) {
			vector.y = -bottom_offset + height;
		}
		return vector;
	}
}
