/*
 * A healing capsule that a vampire drops. Drop throws it upward with a random spin under physics.
 * Once it is moving down below y 0.25, Update pins it to the ground as a kinematic trigger.
 * Whenever it is not falling, it checks overlaps on the vampire layer and heals the first vampire
 * capsule collider found that is not the dropper, capped at MAX_HP, then destroys itself.
 * SetupState saves and restores either the airborne or the landed state and remaps the dropper's
 * id.
 */
using UnityEngine;
using System;

public class LifeCapsuleController : Item
{
	/// <summary>
	/// Only the first five overlaps per frame are examined.
	/// </summary>
	Collider2D[] colliders = new Collider2D[5];
	BoxCollider2D box_collider;
	Rigidbody2D rigid_body;
	bool lies;
	ContactFilter2D contact_filter;

	//from data
	int vampire_id;

	public override void OnAwake()
    {
		box_collider = GetComponent<BoxCollider2D>();
		rigid_body = GetComponent<Rigidbody2D>();
		box_collider.enabled = false;
		rigid_body.simulated = false;
		//filter
		contact_filter = new ContactFilter2D();
		contact_filter.useTriggers = true;
		contact_filter.SetLayerMask(CharacterController.VAMPIRE_LAYER);
	}

	// Update is called once per frame
	void Update()
    {
		if(false == lies)
        {
			// Landing snaps the capsule to y 0.25, clears its motion and rotation, and turns its
			// collider into a trigger so units can walk into it.
			if(rigid_body.velocity.y < 0)
            {
				if(transform.position.y < 0.25f)
                {
					lies = true;
					box_collider.enabled = true;
					rigid_body.isKinematic = true;
					rigid_body.velocity = Vector2.zero;
					rigid_body.angularVelocity = 0;
					transform.position = new Vector3(transform.position.x, 0.25f, 0);
                    transform.rotation = Quaternion.identity;
                    box_collider.isTrigger = true;
				}

				// While falling, the pickup check is skipped.
				return;
			}
        }

        int count = box_collider.OverlapCollider(contact_filter, colliders);
		for(int i = 0; i < count; i++)
        {
			var col = colliders[i];
			if(col.GetType() == typeof(CapsuleCollider2D) && vampire_id != col.gameObject.GetInstanceID())
			{
				var unit = col.transform.GetComponent<CharacterController>();
				// A unit at full health does not consume the capsule, but the break still ends the
				// search for this frame.
				if(unit.HP < unit.MAX_HP)
                {
					// Example: HP 80, MAX_HP 100, capacity 30 gives 110, which is over the cap, so
					// HP becomes 100.
					if(unit.HP + VampireC2Syringes.capsule_heal_point_capacity > unit.MAX_HP)
                    {
						unit.HP = unit.MAX_HP;
					}
					else
                    {
						unit.HP += VampireC2Syringes.capsule_heal_point_capacity;
					}

					unit.UpdateLifeBar();
					GameObject.Destroy(transform.gameObject);
				}
				break;
			}
		}
	}

	public void Drop(CharacterController character)
    {
		vampire_id = character.gameObjectId;

		transform.rotation = Quaternion.Euler(0, 0, -83.093f);
		box_collider.enabled = false;
		rigid_body.simulated = true;
		//закрутка по часовой матрице
		rigid_body.AddTorque(200 * (UnityEngine.Random.value - 0.5f));
		//направление падения
		Vector2 direction = new Vector2(Mathf.Cos(90 * Mathf.Deg2Rad), Mathf.Sign(90 * Mathf.Deg2Rad));
		rigid_body.velocity = direction * (6 + UnityEngine.Random.value * 4);
	}

	public override void Destroy()
    {

    }

    public override byte[] SetupState
	{
		get
		{
			int flags = 0;
			Tools.set(ref flags, 0, lies);
			byte[] state = null;
			Tools.set(ref state, 0, flags);
			Tools.set(ref state, 1, transform.position.x);
			Tools.set(ref state, 2, transform.position.y);
			Tools.set(ref state, 3, rigid_body.velocity.x);
			Tools.set(ref state, 4, rigid_body.velocity.y);
			Tools.set(ref state, 5, transform.rotation.eulerAngles.z);
			Tools.set(ref state, 6, vampire_id);

			return state;
		}

		set
		{
			//save data
			int flags = Tools.getI(value, 0);
			lies = Tools.getB(flags, 0);
			transform.position = new Vector2(Tools.getF(value, 1), Tools.getF(value, 2));
			//update vampire's owner 
			int id = Tools.getI(value, 6);
			foreach(var unit in LevelManager.list_vampires)
            {
				if(unit.gameObjectIdOld == id)
                {
					vampire_id = unit.gameObjectId;
					break;
				}
            }
			//handy dropout
			if(lies)
            {
				box_collider.enabled = true;
				rigid_body.simulated = true;
				rigid_body.isKinematic = true;
				box_collider.isTrigger = true;
			}
			else
            {
				box_collider.enabled = false;
				rigid_body.simulated = true;
				rigid_body.velocity = new Vector2(Tools.getF(value, 3), Tools.getF(value, 4));
				//закрутка по часовой матрице
				transform.rotation = Quaternion.Euler(0, 0, Tools.getF(value, 5));
				rigid_body.AddTorque(200 * (UnityEngine.Random.value - 0.5f));
			}
		}
	}
}
