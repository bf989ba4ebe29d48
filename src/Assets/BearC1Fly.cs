/*
 * A flying bear that drifts sideways at height 12 while swaying its barrel and pulsing the
 * barrel's red tint. It drops the barrel once, either through onClickBarrel (wired as its click
 * action) or automatically after the vampire base is destroyed. While it still carries the barrel,
 * it turns around at x ±45. After the drop it flies on until it passes ±60 and is deleted. showFTU
 * and FTUAction hook it into the tutorial: the first completes a tip and fires a callback on the
 * drop, the second reports when the bear passes the leftmost ground vampire. SetupState saves
 * whether the barrel has been dropped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BearC1Fly : CharacterController
{
    public static List<CharacterController> characters = new List<CharacterController>();
    public static CharacterSettings settings
    {
        get
        {
            // Settings come from the campaign table at index 6, and the PlayerPrefs key is
            // prefixed with its name.
            return SettingsObject.campaign_settings_1.BEARS[6];
        }
    }

    public static int StepDamage
    {
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_base_damage_step", 0);
        }
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_base_damage_step", value);
        }
    }

    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c1_fly"));
        umm.CreateBar(3,
            UiLanguage.getText("upgrade fly barrel"),
            settings.Get<int>("upgrade_barrel_damage_levels"),
            settings.Get<int>("upgrade_barrel_damage_price"),
            delegate
            {
                return StepDamage;
            },
            delegate(int step)
            {
                StepDamage = step;
            });
    }

    public static float value_upgrade_base_damage;

    public static int[] barrel_damage;
    public static float barrel_injury_radius;

    public static void SetupStaticData()
    {
        // Clears the shared list before a new level fills it.
        characters.Clear();

        // A damage multiplier starting at 1. For example, step 2 with a per-step value of 0.25
        // gives 1.5.
        value_upgrade_base_damage = 1 + StepDamage * settings.Get<float>("upgrade_barrel_base_damage_value");
        barrel_damage = settings.Get<int[]>("barrel_damage");
        barrel_injury_radius = settings.Get<float>("barrel_injury_radius");
    }
    //-----------------------------------------------------------------------

    private Transform barrel;
    private SpriteRenderer barrel_sprite_renderer;
    private Material barrel_material;
    private Color barrel_color;

    private float dps_timer = 0.0f;

    private float movement_speed;

    private static readonly float anim_time_attack = 0.14f;

    private float PI2 = 2f * Mathf.PI;

    private float angle_rad;
    private float color_value;
    private bool color_trigger = true;

    private TipModul tip_modul;
    private Image button_image;

    private bool destroy_base = false;
    private bool drop = false;

    /// <summary>
    /// The tutorial callback stored by showFTU, fired once when the barrel drops.
    /// </summary>
    private System.Action barrel_drop;

    public override void OnAwake()
    {
        button_image = transform.Find("Canvas/Button").GetComponent<Image>();
        Debug.Log("button_image is null?: " + (button_image == null));
        // Routes clicks on this unit to onClickBarrel.
        action_on_click = onClickBarrel;
        barrel = transform.Find("barrel_pos");
        barrel_sprite_renderer = barrel.GetComponent<SpriteRenderer>();
        // Starts grey at half alpha; OnUpdate only animates the red channel.
        barrel_color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        barrel_material = barrel_sprite_renderer.material;
        StartAnimation(0, frame_time_ms_walk, true);

        // A local copy so its sign can flip at the turnaround points without changing the
        // settings.
        movement_speed = settings.movement_speed;
        PlaySound(0);
    }

    //---------------------------------------------------

    public override bool CommandListener(
        COMMAND type,
        object obj)
    {
        return false;
    }

    public override CharacterSettings Settings
    {
        get
        {
            return settings;
        }
    }

    public override List<CharacterController> GetCharacterList
    {
        get
        {
            return characters;
        }
    }

    public override void Destroy()
    {
    }
    //---------------------------------------------------

    public override void OnUpdate()
    {
        // Called every frame after the base falls, but the drop flag makes only the first call
        // act. The return also skips movement, so the bear stays where it is.
        if (level_manger.BASE_VAMPIRE.Destroyed)
        {
            onClickBarrel();
            return;
        }

        if (drop == false)
        {
            // The angle advances 3 rad/s and wraps to [0, 2π). The tilt is cos(angle) × 0.3 rad,
            // roughly ±17 degrees.
            angle_rad += Time.deltaTime * 3;
            if (angle_rad > PI2)
            {
                angle_rad -= PI2;
            }
            barrel.eulerAngles = new Vector3(0f, 0f, Mathf.Cos(angle_rad) * 0.3f * Mathf.Rad2Deg);

            // The red channel falls at 2/s down to 0.5, then rises at 3/s up to 1. Since
            // color_value starts at 0, the first frame clamps it to 0.5 and starts the rise.
            if (color_trigger)
            {
                color_value -= Time.deltaTime * 2f;
                if (color_value < 0.5f)
                {
                    color_value = 0.5f;
                    color_trigger = false;
                }
                barrel_color.r = color_value;
            }
            else
            {
                color_value += Time.deltaTime * 3f;
                if (color_value > 1f)
                {
                    color_value = 1f;
                    color_trigger = true;
                }

                barrel_color.r = color_value;
            }

            barrel_material.SetColor("_TintColor", barrel_color);

            // Turnaround only happens while the barrel is held. Flipping localScale.x mirrors the
            // sprite to match the new direction.
            if (transform.position.x > 45)
            {
                movement_speed = -settings.movement_speed;
                Vector3 scale_temp = transform.localScale;
                scale_temp.x = -1.0f;
                transform.localScale = scale_temp;
            }
            else if (transform.position.x < -45)
            {
                movement_speed = settings.movement_speed;
                Vector3 scale_temp = transform.localScale;
                scale_temp.x = 1.0f;
                transform.localScale = scale_temp;
            }
        }
        // Height is forced to 12 every frame, and only x changes.
        transform.position = new Vector3(transform.position.x + Time.deltaTime * movement_speed, 12, transform.position.z);

        if (transform.position.x > 60 || transform.position.x < -60)
        {
            Delete();
        }
    }

    public void onClickBarrel()
    {
        // Runs once. It hides the barrel sprite, plays the drop animation and then returns to the
        // flying loop. The barrel object is spawned at barrel_pos 4 attack frames (0.56 s) later.
        if (drop == false)
        {
            drop = true;
            barrel.GetComponent<SpriteRenderer>().enabled = false;
            StartAnimation(1, anim_time_attack, false);
            SetListeners(delegate
                {
                    StartAnimation(0, frame_time_ms_walk, true);
                });

            animation_handler.AddActionInTime(anim_time_attack * 4, delegate
            {
                Instantiate(GetGameObject(0), barrel.position, Quaternion.identity);
                PlaySound(1);
            });

            // Applies only during the tutorial run with a tip set by showFTU. It marks the tip
            // complete, hides it, fires the callback, then clears tip_modul so this happens once.
            if (GameUIController.run_ftu)
            {
                if (tip_modul != null)
                {
                    if (!tip_modul.Completed)
                    {
                        tip_modul.Completed = true;
                        if (tip_modul.Visible)
                        {
                            tip_modul.Hide();
                        }
                        if (barrel_drop != null)
                        {
                            barrel_drop();
                        }
                        tip_modul = null;
                    }
                }
            }
        }
    }

    public void ButtonSetActive(bool enable)
    {
        button_image.enabled = enable;
    }

    public void showFTU(System.Action barrel_drop)
    {
        // Has to be called before the drop for the tutorial completion in onClickBarrel to take
        // place.
        tip_modul = transform.Find("Canvas/Button/ftu_modul").GetComponent<TipModul>();
        this.barrel_drop = barrel_drop;
        tip_modul.Show();
    }

    // сообщать когда нужно начать обучение - когда вампиры пройдут мишку с пушкой летающую
    public void FTUAction(System.Action cross)
    {
        StartCoroutine(FTUactionCoroutine(cross));
    }

    /// <summary>
    /// Each frame it finds the leftmost non-flying vampire. It finishes once this bear's x is
    /// greater than that vampire's x, then invokes the callback. With no ground vampires, it keeps
    /// waiting.
    /// </summary>
    IEnumerator FTUactionCoroutine(System.Action intersection)
    {
        bool cross = false;
        while (!cross)
        {
            Transform vampire_transform = null;
            var iterator = LevelManager.list_vampires.GetEnumerator();
            while (iterator.MoveNext())
            {
                var current = iterator.Current;
                if (!current.FLYING)
                {
                    if (vampire_transform == null)
                    {
                        vampire_transform = current.transform;
                    }
                    else
                    {
                        if (current.transform.position.x < vampire_transform.position.x)
                        {
                            vampire_transform = current.transform;
                        }
                    }
                }
            }
            iterator.Dispose();

            if (vampire_transform != null)
            {
                if (transform.position.x > vampire_transform.position.x)
                {
                    cross = true;
                    break;
                }
            }
            yield return new WaitForEndOfFrame();
        }

        if (intersection != null)
        {
            intersection();
        }

        yield return null;
    }

    // состояние
    public override byte[] SetupState
    {
        get
        {
            // Four bytes holding an int: 0 means the barrel was dropped, 1 means it is still
            // carried. On restore, only 0 changes anything, by hiding the barrel and setting drop.
            byte[] data = new byte[4];
            if (drop)
            {
                Tools.set(ref data, 0, 0);
            }
            else
            {
                Tools.set(ref data, 0, 1);
            }
            return data;
        }
        set
        {
            int type = Tools.getI(value, 0);
            if (type == 0)
            {
                barrel.GetComponent<SpriteRenderer>().enabled = false;
                drop = true;
            }
        }
    }

}
