/*
 * Runs one base: it holds the base's health, drives its life bar, damage sprite and looping flag
 * animation, and spawns its artillery and resident character. Awake looks up the child objects,
 * spawns the artillery and the layer's character, and loads max health from campaign settings by
 * the object's layer. Hit is the single damage entry point: it lowers HP, pans the camera on the
 * first hit of a fight, spawns a floating damage number, marks the base destroyed at zero and
 * picks the damage sprite. Restart reloads health and clears destruction for a new round without
 * spawning anything again.
 */
using UnityEngine;
using UnityEngine.UI;
public class Base : MonoBehaviour {
	/// <summary>
	/// Damage tiers for the base sprite; status remembers the current tier so Hit swaps the sprite
	/// only when the tier actually changes.
	/// </summary>
	enum DAMAGED { _100, _50, _25 }                 

	DAMAGED status;                                 
	public float HP;                                //кол-во HP базы изменяется при прокачке здоровья
	public float MAX_HP;                            //означание определеяет кол-во лимит
	public GameObject BEAR;                         //компонент который отвечает за создание базового врага с роли медведя
	public GameObject VAMPIRE;                      //компонент который отвечает за создание базового врага с роли вапмира
	public GameObject HEALTHPOINT;                  //заготовка для создания HP 
	public GameObject ARTY;                         //артилерия
	public Sprite[] AnimBaseSprites;				//Спрайты базы
	public Sprite[] AnimFlagSprites;				//Спрайты флагов на базе
	SpriteRenderer sr_flag;							
	SpriteRenderer sr_base;
	float flag_timer;								//Таймер флага
	int flag_frame;									//Фрейм анимации флага
	Image image_life;
	Sprite sprite_100;								
	Sprite sprite_50;
	Sprite sprite_25;
	bool destroy;
	Transform character_position;
	Transform artillery_position;
	AudioSource audio_source;
	public AudioClip clipBlow;
	/// <summary>
	/// Becomes true inside Hit once HP reaches zero and is cleared by Restart; BearC1Archer stops
	/// all action while the vampire base reports true here.
	/// </summary>
	public bool Destroyed {
		get{
			return destroy;	
		}
		set{
			destroy = value;
		}
	}

	/// <summary>
	/// While false, Hit ignores all damage; Restart sets it back to true.
	/// </summary>
	[HideInInspector]
	public bool vulnerable = true;

	HealthPointController hpc;
	BearC2Artillery bear_artillery;
    
	CameraControl camera_control;

	/// <summary>
	/// Write-only setter that also refreshes the bar, e.g. 150 with MAX_HP 300 fills it to 0.5; it
	/// leaves the damage sprite as it is.
	/// </summary>
	public float setHP {
		set {
			HP = value;
			image_life.fillAmount = HP / MAX_HP;
		}
	}

	/// <summary>
	/// HP = MAX_HP first takes the inspector value, and setHealthPoint then replaces both for bear
	/// or vampire base layers. The artillery is parented with worldPositionStays true, so it keeps
	/// its spawn position under the anchor.
	/// </summary>
	void Awake() {
		camera_control = GameObject.Find("Main Camera").GetComponent<CameraControl>();

		audio_source = GetComponent<AudioSource>();
		image_life = transform.Find("lifebar/bar").GetComponent<Image>();
		HP = MAX_HP;
		status = DAMAGED._100;
		sr_base = transform.Find("base").GetComponent<SpriteRenderer>();                    //Спрайт базы
		sr_flag = transform.Find("base/flag").GetComponent<SpriteRenderer>();               //Спрайт флага
		character_position = transform.Find("base/character");
		artillery_position = transform.Find("base/artillery");

		//instance artillery
		if (ARTY != null && artillery_position != null) {
			GameObject obj_arty = Instantiate(ARTY, artillery_position.position, Quaternion.identity);
			obj_arty.transform.SetParent(artillery_position, true);
			bear_artillery = obj_arty.GetComponent<BearC2Artillery>();
		}
		//instance character
		if(this.transform.gameObject.layer == (int)CharacterController.Layers.BEAR_BASE) {
			Instantiate(BEAR, character_position.position, Quaternion.identity); 
			// Bear base health is the per-level value plus the purchased upgrade, e.g. 500 + 50 ×
			// 2 steps = 600.
			int hp_base = SettingsObject.GetCampaignSettings.Get<int[]>("bear_base_hp_level")[LevelManager.LEVEL_RELATIVE];
			hp_base += SettingsObject.campaign_settings_2.Get<int>("upgrade_base_life_value") * StepLife;
			setHealthPoint( hp_base );
		} else if(this.transform.gameObject.layer == (int)CharacterController.Layers.VAMPIRE_BASE) {
			Instantiate(VAMPIRE, character_position.position, Quaternion.identity);
			setHealthPoint( SettingsObject.GetCampaignSettings.Get<int[]>("vampire_base_hp_level")[LevelManager.LEVEL_RELATIVE] );
		}

		// AnimBaseSprites needs at least three entries, in the order full, half and quarter damage
		// tier.
		sprite_100 = AnimBaseSprites[0];
		sprite_50 = AnimBaseSprites[1];
		sprite_25 = AnimBaseSprites[2];
		sr_base.sprite = sprite_100;
	}

	/// <summary>
	/// Purchased base-life upgrade steps, stored in PlayerPrefs so they persist; reads 0 before any
	/// purchase.
	/// </summary>
	public static int StepLife {
		get{
			return PlayerPrefs.GetInt("campaign_settings_2_upgrade_base_life", 0);
		}
		set{
			PlayerPrefs.SetInt("campaign_settings_2_upgrade_base_life", value);
		}
	}

	public BearC2Artillery GetBearArtillery {
		get{
			return bear_artillery;
		}
	}

	/// <summary>
	/// Recomputes max health with the same formulas as Awake, then resets the bar, sprite, tier,
	/// vulnerability and the artillery without spawning new objects.
	/// </summary>
	public void Restart() {
		//instance character
		if(transform.gameObject.layer == (int)CharacterController.Layers.BEAR_BASE) {
			int hp_base = SettingsObject.GetCampaignSettings.Get<int[]>("bear_base_hp_level")[LevelManager.LEVEL_RELATIVE];
			hp_base += SettingsObject.campaign_settings_2.Get<int>("upgrade_base_life_value") * StepLife;
			setHealthPoint( hp_base ); 
			Debug.Log("BASE HEALTH");
		} else if(transform.gameObject.layer == (int)CharacterController.Layers.VAMPIRE_BASE) {
			setHealthPoint( SettingsObject.GetCampaignSettings.Get<int[]>("vampire_base_hp_level")[LevelManager.LEVEL_RELATIVE] );
		}

		destroy = false;
		image_life.fillAmount = 1;
		sr_base.sprite = sprite_100; status = DAMAGED._100;
		vulnerable = true;

		if (bear_artillery != null) {
			bear_artillery.Restart();
		}
	}

	/// <summary>
	/// Sets both values so the base starts at full health; the bar isn't touched here, so callers
	/// refresh fillAmount themselves.
	/// </summary>
	void setHealthPoint(int value) {
		MAX_HP = value;  
		HP = value;                                         
	}

	void Update() {
		if (GameUIController.Pause)
			return;

		updateFlag();  
	}

	void updateFlag() {
		// Accumulates frame time and shows the next flag sprite every 0.1 s; subtracting 0.1
		// instead of zeroing keeps the leftover time, and at most one frame advances per Update
		// call.
		flag_timer += Time.deltaTime;
		if (flag_timer > 0.1f) {
			flag_timer -= 0.1f;

			sr_flag.sprite = AnimFlagSprites[flag_frame++];
			if (flag_frame >= AnimFlagSprites.Length)
				flag_frame = 0;
		}
	}

	/// <summary>
	/// Zero or negative damage is ignored, so negative values can't heal the base through this
	/// path.
	/// </summary>
	public void Hit(float damage) {

		if (vulnerable == false)
			return;
		
		if (damage <= 0f)
			return;

		HP -= damage;                                       //Уменьшение HP базы

		//move camera
		if (camera_control != null && !CameraControl.fight) {
			camera_control.Move(transform.position);
			CameraControl.fight = true;
		}

		InstanceHealPoints( damage.ToString(), Color.red ); //Создать над базой кол-во HP

		// HP is clamped to 0 so the bar never goes negative, and the blow sound plays with the
		// destroyed flag set.
		if (HP <= 0) {
			HP = 0;
			destroy = true;                                 //Если ХП<0 то для свойства destroy устанавливается значение истина
			SoundManager.PlaySound(audio_source, clipBlow);
		}

		float life_base = HP / MAX_HP;                      //Процентное соотношения ХП от базового значения ХП по которому будет обновляться картинка основания
		image_life.fillAmount = life_base;                  //Обновление основание судя по ХП

		// Tiers follow the bar fraction: with MAX_HP 400, HP 100 gives 0.25 and the quarter
		// sprite, HP 180 gives 0.45 and the half sprite, anything above 0.5 the full sprite.
		if (image_life.fillAmount <= 0.25f) {
				if (status != DAMAGED._25) {		        //Если ХП меньше на 25% смена текущего спрайта на сруктуру 25%
					sr_base.sprite = sprite_25;
	            	  status = DAMAGED._25;
	            }
	        } else if (image_life.fillAmount <= 0.5f) {	    //иначе если < 50% смена основания сруктуры на 50%
				if (status != DAMAGED._50) {
					sr_base.sprite = sprite_50;
	            	  status = DAMAGED._50;
	            }
	        } else if (status != DAMAGED._100){
	        	sr_base.sprite = sprite_100;                //иначе если полностью обновление основания на 100% сруктуру
				  status = DAMAGED._100;
			}
	}
			

	/// <summary>
	/// Spawns the floating number 3.5 units above the base. The previous popup is passed to start
	/// before this one is stored, so each popup receives the one created before it.
	/// </summary>
	void InstanceHealPoints(string value, Color color) {
		if (HEALTHPOINT == null)
			return;

		Vector3 position = this.transform.position;       //берем базовую позицию
		position.y += 3.5f;                                 //прибавляем в у

		GameObject obj = Instantiate(HEALTHPOINT);
		HealthPointController health_point = obj.GetComponent<HealthPointController>();

		if (health_point != null) {
			health_point.start(  value,
							color,
							position,
							hpc
						);	
		}

		this.hpc = health_point;
	}

    /// <summary>
    /// Damage as a fraction of max health, e.g. 0.1 against MAX_HP 400 deals 40 through Hit.
    /// </summary>
    public void HitPercent(float value) {
		float hit_damage = MAX_HP * value;
		Hit(hit_damage);
	}
}
