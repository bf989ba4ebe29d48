/*
 * Runs a flying bear unit that patrols back and forth at a fixed height, releases gas over
 * vampires below it, can drop one nuclear bomb, and crashes with an explosion when killed. Upgrade
 * steps are kept in PlayerPrefs, and SetupStaticData turns them and the settings into static
 * tuning values; OnAwake reads those values, so SetupStaticData has to run before any plane
 * spawns. Each frame OnUpdate calls the current STAGE delegate. _FLY moves the plane, detects
 * enemies, grows and ticks the gas areas, and on DIE switches to _FALL. _FALL steers the plane
 * down until it nears the ground, then calls Blow and schedules deletion. OnClickPlane serves both
 * the on-screen button and the automatic drop, and the drop flag makes the bomb one-shot;
 * SetupState packs that flag and the heading so a saved plane can be restored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BearC2Plane : CharacterController
{
    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// Slot 6 of the second campaign's bear table; the PlayerPrefs keys below are prefixed with its
    /// name, so renaming the entry resets stored upgrades.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.BEARS[6]; } }
    /// <summary>
    /// Upgrade steps persist across sessions in PlayerPrefs and default to 0, meaning not upgraded.
    /// </summary>
    public static int StepLife { get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); } }
    public static int StepBuildTime { get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); } }
    public static int StepNuclearBomb { get { return PlayerPrefs.GetInt(settings.name + "upgrade_nuclear_bomb_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_nuclear_bomb_step", value); } }

    /// <summary>
    /// Registers three upgrade bars, each given a getter and a setter lambda so the menu reads and
    /// writes the persisted step directly.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c2_plane"));
        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"), () => { return StepLife; }, (int step) => { StepLife = step; });
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"), () => { return StepBuildTime; }, (int step) => { StepBuildTime = step; });
        umm.CreateBar(2, UiLanguage.getText("upgrade_bear_c2_plane_nuclear_bomb"), settings.Get<int>("upgrade_nuclear_bomb_levels"), settings.Get<int>("upgrade_nuclear_bomb_price"), () => { return StepNuclearBomb; }, (int step) => { StepNuclearBomb = step; });
    }

    /// <summary>
    /// Recomputes the statics from settings and upgrade steps; call it again after buying an
    /// upgrade, or new planes keep the old values.
    /// </summary>
    public static void SetupStaticData()
    {
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        // Each build-time step subtracts a fixed amount: base 10 with 2 steps of 1.5 gives 7.
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        damage_explode = settings.Get<int[]>("damage_explode");
        enemy_detection_distance = settings.Get<float>("enemy_detection_distance");
        gas_hit_duration_sec = settings.Get<float>("gas_hit_duration_sec");
        gas_hit_frequency_sec = settings.Get<float>("gas_hit_frequency_sec");
        falling_speed = settings.Get<float>("falling_speed");
        explode_radius = settings.Get<float>("explode_radius");
        nuclear_bomb_damage = settings.Get<int[]>("nuclear_bomb_damage");
        nuclear_bomb_injury_radius = settings.Get<float>("nuclear_bomb_injury_radius");
        nuclear_bomb_autodrop_level = settings.Get<int>("nuclear_bomb_autodrop_level");
        bear_level_planes_limitations = SettingsObject.GetCampaignSettings.Get<int[]>("bear_level_planes_limitation");
        // The bomb becomes available once at least one nuclear bomb step has been bought.
        nuclear_bomb_available = StepNuclearBomb > 0;
    }

    public static int bear_planes_limitations;
    public static float build_time_value;
    public static float nuclear_bomb_injury_radius;
    public static int[] nuclear_bomb_damage;

    private static int[] damage_explode;
    private static int[] bear_level_planes_limitations;
    private static float enemy_detection_distance;
    private static float gas_hit_duration_sec;
    private static float gas_hit_frequency_sec;
    private static float falling_speed;
    private static float explode_radius;
    private static int nuclear_bomb_autodrop_level;// уровень с которого самолет начинает сам сбрасывать бомбы
    private static int value_upgrade_life;// коэффициент для апгрейда 

    float PI2 = 2f * Mathf.PI;
    float dps_timer;
    float angle_rad;
    float color_value;
    private bool direction_right = true;

    Image button_image;
    /// <summary>
    /// Per-frame behaviour delegate: _FLY, _FALL, or null once the crash has finished.
    /// </summary>
    System.Action STAGE;
    Transform gas;
    Transform gas_emiter;
    Transform ground;
    Transform bomb_position;
    ParticleController particle_controller;
    /// <summary>
    /// Each gas area packs x = start x, y = current end x, z = seconds of life left, w = seconds
    /// until its next damage tick.
    /// </summary>
    List<Vector4> list_infected_areas;
    /// <summary>
    /// Index of the area that is still being extended; it stays valid because areas are only
    /// removed while gen_area is false.
    /// </summary>
    int active_area_index;
    /// <summary>
    /// True while the newest area is still growing with the plane.
    /// </summary>
    bool gen_area = false;
    bool drop = false;
    bool gas_sound_play = false;
    float gas_hit_frequency_timer;

    static bool nuclear_bomb_available = false;

    /// <summary>
    /// Plane setup: caches child transforms, wires the click action, sets HP and spawns the
    /// separate gas object.
    /// </summary>
    public override void OnAwake()
    {
        list_infected_areas = new List<Vector4>();

        button_image = transform.Find("Canvas/Button").GetComponent<Image>();
        transform.Find("Canvas/Button").GetComponent<UnityEngine.UI.Button>();
        bomb_position = transform.Find("bomb_position");
        gas_emiter = transform.Find("gas_emiter");

        action_on_click = OnClickPlane;


        StartAnimation(
                    0,
                    frame_time_ms_walk,
                    true,
                    true
                );



        // Upgraded HP is base HP plus step times the per-step value.
        setupHP = settings.heal_point + value_upgrade_life;

        // The gas effect is instantiated as a separate object rather than a child, so it is
        // positioned by hand each frame and destroyed separately in Destroy.
        gas = GameObject.Instantiate(GetGameObject(0)).transform;
        particle_controller = gas.GetComponent<ParticleController>();
        ground = gas.Find("ground");




        // The gas "ground" marker is kept at y 0 directly under the plane.
        ground.position = new Vector3(transform.position.x, 0);

        STAGE = _FLY;
        status = STATUS.FLY;


        StartCoroutine(CoroutineMethod(1f, () =>
        {
            PlaySound(1, 0.3f, 0f, false, true);
        }));
    }

    /// <summary>
    /// Flight stage: turns around at x ±45, holds y at 12, emits and ticks gas, and moves to the
    /// fall stage when killed.
    /// </summary>
    void _FLY()
    {

        if (transform.position.x > 45f)
        {
            direction_right = false;
            spriteFlip(true);
        }
        else if (transform.position.x < -45f)
        {
            direction_right = true;
            spriteFlip(false);
        }

        ground.position = new Vector3(transform.position.x, 0);

        transform.position = new Vector3
        (
            transform.position.x + (Time.deltaTime * (direction_right ? settings.movement_speed : -settings.movement_speed)),
            12f,
            transform.position.z
        );


        // Past ±60 the plane is deleted; the ±45 turn-around normally keeps it inside this band.
        if (transform.position.x > 60f || transform.position.x < -60f)
        {
            Delete();
        }

        // The detection segment is centred on the plane: it starts half the detection distance to
        // the left and runs that full distance to the right.
        var hits = Tools.hitsVector(new Vector2(transform.position.x - enemy_detection_distance / 2, character_height_half), Vector2.right, enemy_detection_distance, VAMPIRE_LAYER);

        // Automatic drop, once the level reaches the configured one: it fires when the plane
        // passes x 40, going through the same path as a manual click.
        if (nuclear_bomb_available && !drop && Tools.AbilityAtLevel(nuclear_bomb_autodrop_level, LevelManager.LEVEL))
        {
            if (transform.position.x > 40f)
            {
                OnClickPlane();
            }
        }

        gas.transform.position = gas_emiter.transform.position;

        // Gas runs only while a vampire is within the segment; losing contact stops the particles
        // and closes the growing area so the next contact starts a new one.
        if (hits.Length > 0)
        {
            if (!particle_controller.isPlay)
            {
                particle_controller.Play(0f, 0f);
            }

            GenAreaStart();
        }
        else
        {
            if (particle_controller.isPlay)
            {
                particle_controller.Stop(0f);
            }

            GenAreaStop();
        }

        // The looping gas sound runs while any area exists, including areas that outlive the
        // contact, and stops only when the list is empty.
        if (list_infected_areas.Count > 0)
        {
            if (!gas_sound_play)
            {
                PlaySound(2, 0.3f, 0f, true, false);
                gas_sound_play = true;
            }


            // The index is stepped back after RemoveAt so the element shifted into slot i is not
            // skipped.
            for (int i = 0; i < list_infected_areas.Count; i++)
            {
                Vector4 item = list_infected_areas[i];
                if (item.z <= 0)
                {
                    // Expired areas are removed only while no area is growing; this keeps
                    // active_area_index pointing at the right entry.
                    if (!gen_area)
                    {
                        list_infected_areas.RemoveAt(i);
                        i--;
                        if (list_infected_areas.Count == 0) break;
                    }
                }
                else
                {
                    // When the tick timer has run out it is reset to the full interval and the
                    // damage check runs once.
                    if (item.w < 0)
                    {
                        item.w = gas_hit_frequency_sec;
                        // This overload takes the area's start and end x and the half height, so
                        // the whole stretch laid down so far is checked.
                        hits = Tools.hitsVector(item.x, item.y, character_height_half, VAMPIRE_LAYER);
                        if (hits.Length > 0)
                        {
                            foreach (var hit in hits)
                            {
                                if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
                                {

                                    CharacterController character = hit.collider.transform.GetComponent<CharacterController>();
                                    var damage = settings.damage[character.Settings.index];
                                    if (character != null && damage != 0)
                                    {
                                        character.Hit(damage);
                                    }
                                }
                                else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
                                {
                                    Base character_base = hit.collider.transform.parent.GetComponent<Base>();
                                    // Bases take the last entry of the damage table; characters
                                    // use the entry at their settings index.
                                    var damage = settings.damage[settings.damage.Length - 1];
                                    if (character_base != null)
                                    {
                                        character_base.Hit(damage);
                                    }
                                }
                            }
                        }
                    }

                    // Vector4 is a struct, so the decremented copy has to be written back into the
                    // list.
                    item.z -= Time.deltaTime;
                    item.w -= Time.deltaTime;
                    list_infected_areas[i] = item;
                }
            }

        }
        else
        {
            if (gas_sound_play)
            {
                GetAudioSource.Stop();
                gas_sound_play = false;
            }
        }

        // DIE is cleared right away so the switch to the fall stage happens only once.
        if (DIE)
        {
            DIE = false;
            if (particle_controller.isPlay)
            {
                particle_controller.Stop(0f);
            }
            GenAreaStop();
            StartAnimation(1, frame_time_ms_walk, true, true);
            CollidersActive(false);

            STAGE = _FALL;
            status = STATUS.FALL;
        }
    }

    /// <summary>
    /// Falling stage: turns the nose toward straight down while moving; below y 2 it explodes,
    /// becomes inert and deletes itself 2 seconds later.
    /// </summary>
    void _FALL()
    {
        if (transform.position.y < 2f)
        {
            var go = GameObject.Instantiate(GetGameObject(1), new Vector2(transform.position.x, 0), Quaternion.identity);
            go.GetComponent<ParticleController>().Play(0, 2f);

            SetChangeColor(Color.clear, 0.5f);

            Blow();

            STAGE = null;

            status = STATUS.DIE;
            // STAGE is null by now, so OnUpdate does nothing during the 2-second fade before
            // deletion.
            Coroutine(2f, () =>
            {
                Delete();
            });
        }
        else
        {
            ground.position = new Vector3(transform.position.x, 0);
            UpdateAngle(Vector2.down);
        }

    }

    /// <summary>
    /// Turns the plane toward aim_target and moves it one frame along its heading. The heading is
    /// the plane's left or right axis, chosen by direction, rotated by its current rotation.
    /// </summary>
    Vector2 UpdateAngle(Vector2 aim_target)
    {
        Vector2 transform_position = transform.position;
        Vector2 rotation = Vector2.zero;

        if (!direction_right)
        {
            rotation = transform.rotation * Vector2.left;
        }
        else
        {
            rotation = transform.rotation * Vector2.right;
        }

        float angle = Vector2.SignedAngle(rotation, aim_target);

        // Already aligned: move straight along the target at movement speed without rotating.
        if (angle == 0)
        {
            Vector2 step = aim_target * settings.movement_speed * Time.deltaTime;
            transform.position = new Vector2(transform_position.x + step.x, transform_position.y + step.y);

            return rotation;
        }

        float rotate_speed = 5;
        // The turn rate grows with the remaining angle plus a 5°/s floor. At a 90° error with a
        // 0.02 s frame: (90 + 5) × 0.02 = 1.9° this frame.
        float angle_rotate = (angle > 0 ? angle + rotate_speed : angle - rotate_speed) * Time.deltaTime;

        transform.Rotate(0, 0, angle_rotate);

        // If this frame's turn would overshoot, the movement direction snaps to the target for
        // this step.
        if (angle > 0)
        {
            if (angle - angle_rotate < 0)
            {
                rotation = aim_target;
            }
        }
        else
        {
            if (angle + angle_rotate > 0)
            {
                rotation = aim_target;
            }
        }

        Debug.DrawLine(transform_position, transform_position + rotation * 10, Color.green);
        Debug.DrawLine(transform_position, transform_position + aim_target * 10, Color.blue);


        // Movement uses the heading from before this frame's rotation unless it was snapped above.
        Vector2 dir = rotation * settings.movement_speed * Time.deltaTime;
        transform.position = new Vector2(transform_position.x + dir.x, transform_position.y + dir.y);


        return rotation;
    }

    /// <summary>
    /// Starts a new gas area at the plane's x, or stretches the active one to the current x and
    /// refreshes its lifetime.
    /// </summary>
    void GenAreaStart()
    {
        if (!gen_area)
        {
            list_infected_areas.Add(new Vector4(transform.position.x, transform.position.x, gas_hit_duration_sec, gas_hit_frequency_sec));
            active_area_index = list_infected_areas.Count - 1;
            gen_area = true;
        }
        else
        {
            // Refreshing z keeps the active area alive for as long as the plane keeps finding
            // enemies.
            Vector3 item = list_infected_areas[active_area_index];
            item.z = gas_hit_duration_sec;
            item.y = transform.position.x;
            list_infected_areas[active_area_index] = item;

            // Once an area spans more than 4 units it is closed, and the next call opens a fresh
            // one. Starting at x 10, reaching x 14.5 gives 4.5, which closes it.
            float delta = Mathf.Abs(item.y - item.x);
            if (delta > 4)
            {
                gen_area = false;
            }
        }

    }

    /// <summary>
    /// Crash explosion: damages everything on the included layers within explode_radius on either
    /// side of the plane, bears as well as vampires.
    /// </summary>
    void Blow()
    {
        PlaySound(0);

        // The segment starts one radius left of the plane and runs twice the radius, at the
        // plane's y plus half its height.
        var hits = Tools.hitsVector(new Vector2(transform.position.x - explode_radius, transform.position.y + character_height_half), Vector2.right, explode_radius * 2, BASE_LAYER | SIDE_ENEMY_IMPACT);



        foreach (var hit in hits)
        {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = hit.collider.transform.GetComponent<CharacterController>();
                if (character != null)
                {
                    var damage = damage_explode[character.Settings.index];
                    character.Hit(damage);
                }
            }
            if (hit.collider.gameObject.layer == (int)Layers.BEAR && hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = hit.collider.transform.GetComponent<CharacterController>();
                if (character != null)
                {
                    var damage = damage_explode[character.Settings.index];
                    character.Hit(damage);
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                Base character_base = hit.collider.transform.parent.GetComponent<Base>();
                var damage = damage_explode[damage_explode.Length - 1];

                if (character_base != null)
                {
                    character_base.Hit(damage);
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                Base character_base = hit.collider.transform.parent.GetComponent<Base>();
                var damage = damage_explode[damage_explode.Length - 1];
                // The bear base takes the last damage entry minus its damage reduction value; the
                // vampire base above takes the full entry.
                damage -= damage_reduction_value;
                if (character_base != null)
                {
                    character_base.Hit(damage);
                }
            }
        }
    }

    void GenAreaStop()
    {
        if (gen_area)
        {
            gen_area = false;
        }
    }

    public override bool CommandListener(COMMAND type, object obj)
    {
        return false;
    }

    public override CharacterSettings Settings { get { return settings; } }

    public override List<CharacterController> GetCharacterList { get { return characters; } }

    /// <summary>
    /// The gas object is not a child of the plane, so it is destroyed here, 5 seconds after the
    /// plane.
    /// </summary>
    public override void Destroy()
    {

        if (gas != null)
            GameObject.Destroy(gas.gameObject, 5f);


    }

    /// <summary>
    /// STAGE is null after the crash ends, so nothing runs then.
    /// </summary>
    public override void OnUpdate()
    {
        if (Pause) return;
        if (STAGE != null)
            STAGE();
    }

    /// <summary>
    /// Drops the bomb at most once: drop is set and the button hidden before the bomb is spawned,
    /// so later clicks and autodrop checks do nothing.
    /// </summary>
    public void OnClickPlane()
    {
        UnityEngine.Debug.Log(" OnClickPlane()");
        if (nuclear_bomb_available && !drop)
        {
            drop = true;
            button_image.enabled = false;

        
            
            // The bomb is rotated -90° when flying right and +90° when flying left, and its
            // direction flag is passed to Setup.
            if (direction_right)
            {

                GameObject.Instantiate(GetGameObject(2), bomb_position.position, Quaternion.Euler(0, 0, -90)).GetComponent<NuclearBombController>().Setup(true);
            }
            else
            {
                GameObject.Instantiate(GetGameObject(2), bomb_position.position, Quaternion.Euler(0, 0, 90)).GetComponent<NuclearBombController>().Setup(false);
            }
        }
    }

    /// <summary>
    /// Saved state is one int of bit flags. Bit 0 is drop and bit 1 is direction_right; a dead
    /// plane returns null.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            if (status == STATUS.DIE)
            {
                return null;
            }

            int state = 0;


            Tools.set(ref state, 0, drop);
            Tools.set(ref state, 1, direction_right);

            byte[] data = null;
            Tools.set(ref data, 0, state);
            return data;
        }
        // Restores the flags, sprite facing and button, then chooses the stage from the current
        // status.
        set
        {
            int state = Tools.getI(value, 0);
            drop = Tools.getB(state, 0);
            direction_right = Tools.getB(state, 1);

            if (direction_right)
            {
                spriteFlip(false);
            }
            else
            {
                spriteFlip(true);
            }

            if (drop)
            {
                button_image.enabled = false;
    
            }

            // FALL also turns colliders and gas off again, as the DIE branch of _FLY would have
            // done; any other status leaves STAGE as it was.
            switch (status)
            {
                case STATUS.FLY:
                    STAGE = _FLY;
                    break;
                case STATUS.FALL:
                    CollidersActive(false);
                    if (particle_controller.isPlay)
                    {
                        particle_controller.Stop(0f);
                    }
                    GenAreaStop();
                    STAGE = _FALL;
                    break;
                default:

                    break;
            }
        }
    }
}
