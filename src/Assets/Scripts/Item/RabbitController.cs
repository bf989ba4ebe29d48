/*
 * Drives one thrown rabbit projectile from launch to explosion. A caller picks one of the three
 * public shoot methods, which loads that rabbit type's animations, effect, damage table and
 * radius, then calls shoot to give it a 45-degree launch velocity. Each Update runs the delegate
 * held in stage, and each stage hands over to the next in a fixed order: flight, landing frames,
 * prepare frames, then a single explosion that damages characters and bases along a horizontal
 * line. The pause handler and SetupState read state_stage, which numbers that order 1 to 4, so the
 * two must stay in step.
 */
using UnityEngine;

public class RabbitController : Item {

    /// <summary>
    /// Selects the animation sets, the damage table, the explosion effect, the sound and the extra
    /// side effects used for each rabbit.
    /// </summary>
    private enum RABBIT {
        GARLIC, BOMB, HOLY
    };

    /// <summary>
    /// Signature of the per-frame stage handlers; stage holds the one currently running.
    /// </summary>
    private delegate void STAGES();

    /// <summary>
    /// Seconds per animation frame, shared by the landing and prepare stages, so a 5-frame sequence
    /// lasts about 0.7 seconds.
    /// </summary>
    private static float animation_fps = 0.14f;

    private RABBIT rabbit_type;
    private Rigidbody2D rigid_body;
    private SpriteRenderer sprite_renderer;
    private bool run, blow;
    /// <summary>
    /// Damage table indexed by the hit character's Settings.index; its last entry is used when a
    /// base is hit.
    /// </summary>
    private int[] damage;
    /// <summary>
    /// Tint applied to a character while it carries the garlic debuff; it is reset to white when
    /// the debuff ends.
    /// </summary>
    private Color garlic_color = new Color(0.20312500f, 0.76953125f, 0.16015625f, 1.00f);

    public Sprite AnimFly;
    public Sprite[] AnimGarlic, AnimGarlicLanding, AnimBomb, AnimBobmLanding, AnimHoly, AnimHolyLanding;

    private STAGES stage;
    private Sprite[] active_prepare, active_landing;
    public GameObject effectExplosionGarlic, effectExplosionBomb, effectExplosionHoly;
    private GameObject effectExplosion;

    private float anim_timer, radius_attack;
    /// <summary>
    /// state_stage mirrors stage as a number (1 fly, 2 landing, 3 prepare, 4 blow) so it can be
    /// read by the pause handler and saved in SetupState; frame indexes the sprite array of the
    /// current animation.
    /// </summary>
    private int frame, state_stage;

    /// <summary>
    /// Per-shot value passed to a shoot method; it is taken off character damage and added to base
    /// damage.
    /// </summary>
    private int damage_reduced;

    //--------------------//
    private AudioSource audio_source;
    public AudioClip clipFly, clipLanding, clipGarlic, clipBomb, clipHoly;
    //--------------------//

    private System.Action<bool> PauseDelegate;

    //--------------------// Функция запуска
    public override void OnAwake() {
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        sprite_renderer.sprite = AnimFly;
        run = false;

        // Physics stays on only while flying (state_stage 1) and unpaused; in every later stage
        // the rabbit stands still, so resuming must not turn physics back on.
        PauseDelegate = (pause) =>
        {
            rigid_body.simulated = !pause && state_stage == 1;
        };

        // The handler is added to a static event, so Destroy has to remove it or the event would
        // keep calling into this rabbit after it is gone.
        GameUIController.PauseDelegate += PauseDelegate;
    }
    //--------------------// Анимация полета
    private void stage_FLY() {
        // Spins the rabbit clockwise at 500 degrees per second while airborne.
        transform.Rotate(Vector3.forward, -Time.deltaTime * 500);
        // Ground level is y = 0. On touching it, the rabbit is snapped to the ground, turned
        // upright, stopped and frozen before the landing animation starts.
        if (transform.position.y < 0) {
            transform.position = new Vector3(transform.position.x, 0, 0);
            transform.rotation = Quaternion.identity;
            rigid_body.velocity = Vector3.zero;
            rigid_body.simulated = false;
            stage = stage_LANDING;
            state_stage = 2;

            SoundManager.PlaySound(audio_source, clipLanding);
        }
    }
    //--------------------// Анимация приземления
    private void stage_LANDING() {
        anim_timer += Time.deltaTime;
        // The timer is reduced by one frame length rather than set to zero, so leftover time
        // carries over and frame pacing does not drift with uneven frame times.
        if (anim_timer >= animation_fps) {
            sprite_renderer.sprite = active_landing[frame];
            anim_timer -= animation_fps;
            frame++;
            // The frame counter goes back to 0 here so the prepare animation starts at its first
            // sprite.
            if (frame >= active_landing.Length) {
                frame = 0;
                stage = stage_PREPARE;
                state_stage = 3;
            }
        }
    }
    //--------------------// Анимация подготвки
    private void stage_PREPARE() {
        anim_timer += Time.deltaTime;
        if (anim_timer >= animation_fps) {
            sprite_renderer.sprite = active_prepare[frame];
            anim_timer -= animation_fps;
            frame++;
            // After the last prepare sprite, control passes to stage_BLOW, which Update keeps
            // calling every frame until the object is destroyed.
            if (frame >= active_prepare.Length) {
                frame = 0;
                stage = stage_BLOW;
                state_stage = 4;
            }
        }
    }
    //--------------------//
    private void stage_BLOW() {
        // The blow flag makes the damage, effect and sound happen in a single frame even though
        // this stage keeps running every frame after that.
        if (!blow) {
            // Casts a line of length 2 * radius_attack centred on the rabbit, at half character
            // height above its y, and gathers everything on CharacterController.BASE_LAYER along
            // it.
            RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - radius_attack, transform.position.y + CharacterController.character_height_half), Vector2.right, radius_attack * 2, CharacterController.BASE_LAYER);
            foreach (RaycastHit2D hit in hits) {
                // Only the character's CapsuleCollider2D counts as a hit.
                if (hit.collider.gameObject.layer == Tools.LAYER_CHARACTER && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
                    CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                    if (enemy_character != null) {
                        // Example: with a damage table of [10, 20, 30], a character of index 1 and
                        // damage_reduced 5, the hit is 20 - 5 = 15, plus the upgrade value when
                        // the bears' damage ability is on.
                        int damage = this.damage[enemy_character.Settings.index];
                        damage -= damage_reduced;
                        if (BearC1Mace.ability_bears_damage) {
                            damage += BearC1Mace.value_upgrade_bears_damage;
                        }
                        // sendMsg runs before Hit, so the character gets the rabbit-type message
                        // before it takes the damage.
                        sendMsg(enemy_character);
                        enemy_character.Hit(damage);

                        int debuff = BearC1Gun.debuff_rabbit_garlic[enemy_character.Settings.index];
                        // Only garlic rabbits apply the debuff, and only for character indexes
                        // whose debuff entry is above zero; the green tint is set now and the
                        // callback sets it back to white when the reduction ends.
                        if (rabbit_type == RABBIT.GARLIC && debuff > 0) {
                            enemy_character.SetDamageReduction(debuff, BearC1Gun.rabbit_debuff_duration, () => {
                                enemy_character.SetChangeColor(Color.white, 0.5f);
                            });
                            enemy_character.SetChangeColor(garlic_color, 0.5f);
                        }
                    }
                } else if (hit.collider.gameObject.layer == Tools.LAYER_BASE) {
                    // The base component is looked up on the parent of the collider that was hit.
                    Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
                    if (enemy_base != null) {
                        // Example: with a table of [10, 20, 30] and damage_reduced 5, a base takes
                        // 30 + 5 = 35, plus the upgrade value when it is active.
                        int damage = this.damage[this.damage.Length - 1];
                        damage += damage_reduced;       // <- Damage To Base
                        if (BearC1Mace.ability_bears_damage) {
                            damage += BearC1Mace.value_upgrade_bears_damage;
                        }
                        enemy_base.Hit(damage);
                    }
                }
            }
            blow = true;
            // The sprite is cleared to hide the rabbit. The object itself lives 3 more seconds,
            // which matches the 3 passed to the particle effect and lets the explosion clip on
            // this object's AudioSource play out.
            sprite_renderer.sprite = null;
            GameObject effect = Instantiate(effectExplosion, transform.position, Quaternion.identity);
            effect.GetComponent<ParticleController>().Play(0, 3);
            Destroy(transform.gameObject, 3f);

            switch (rabbit_type) {
                case RABBIT.BOMB:
                    SoundManager.PlaySound(audio_source, clipBomb);
                    break;
                case RABBIT.GARLIC:
                    SoundManager.PlaySound(audio_source, clipGarlic);
                    break;
                case RABBIT.HOLY:
                    SoundManager.PlaySound(audio_source, clipHoly);
                    break;
            }
        }
    }
    //--------------------// Метод отправляет соответствующие сообщения в завис. от типа зайца и белки
    private void sendMsg(CharacterController enemy_character) {
        // Sends a text command to characters of index 2, 4 and 7, picked by rabbit type: "holy" to
        // all three, and "garlic" to index 4 only.
        switch (enemy_character.Settings.index) {
            case 2:                   // Монашка
                if (rabbit_type == RABBIT.HOLY) {
                    enemy_character.CommandListener(CharacterController.COMMAND.MSG, "holy");
                }
                break;
            case 4:                   // Сержант
                if (rabbit_type == RABBIT.GARLIC) {
                    enemy_character.CommandListener(CharacterController.COMMAND.MSG, "garlic");
                } else if (rabbit_type == RABBIT.HOLY) {
                    enemy_character.CommandListener(CharacterController.COMMAND.MSG, "holy");
                }
                break;
            case 7:                   // Писарь
                if (rabbit_type == RABBIT.HOLY) {
                    enemy_character.CommandListener(CharacterController.COMMAND.MSG, "holy");
                }
                break;
        }
    }
    //--------------------//
    private void Update() {
        if (GameUIController.Pause)
            return;
        // Until a shoot method runs, run is false and stage is null, so a freshly spawned rabbit
        // does nothing.
        if (!run) {
            return;
        }
        if (stage != null) {
            stage();
        }
    }
    //--------------------// Метод запускает анимацию для зайца чеснока
    //source - Начальная позиция
    //target - Цель
    public void shootRabbitGarlic(Vector3 source, Vector3 target, int damage_reduced) {
        // The type-specific fields are set before shoot; damage_reduced is stored afterwards,
        // which works because it is read only when the rabbit explodes.
        rabbit_type = RABBIT.GARLIC;
        radius_attack = BearC1Gun.rabbit_garlic_injury_radius;
        active_prepare = AnimGarlic;
        active_landing = AnimGarlicLanding;
        effectExplosion = effectExplosionGarlic;
        damage = BearC1Gun.rabbit_garlic_damage;
        shoot(source, target);
        this.damage_reduced = damage_reduced;

        SoundManager.PlaySound(audio_source, clipFly);
    }
    //--------------------// Метод запускает анимацию для зайца бомбы
    //source - Начальная позиция
    //target - Цель
    public void shootRabbitBomb(Vector3 source, Vector3 target, int damage_reduced) {
        rabbit_type = RABBIT.BOMB;
        radius_attack = BearC1Gun.rabbit_bomb_injury_radius;
        active_prepare = AnimBomb;
        active_landing = AnimBobmLanding;
        effectExplosion = effectExplosionBomb;
        damage = BearC1Gun.rabbit_bomb_damage;
        shoot(source, target);
        this.damage_reduced = damage_reduced;
        SoundManager.PlaySound(audio_source, clipFly);
    }
    //--------------------// Метод запускает анимацию для зайца святости
    //source - Начальная позиция
    //target - Цель
    public void shootRabbitHoly(Vector3 source, Vector3 target, int damage_reduced) {
        rabbit_type = RABBIT.HOLY;
        radius_attack = BearC1Gun.rabbit_holy_injury_radius;
        active_prepare = AnimHoly;
        active_landing = AnimHolyLanding;
        effectExplosion = effectExplosionHoly;
        damage = BearC1Gun.rabbit_holy_damage;
        shoot(source, target);
        this.damage_reduced = damage_reduced;
        SoundManager.PlaySound(audio_source, clipFly);
    }
    //--------------------// Метод запускает анимацию в общем
    private void shoot(Vector3 source, Vector3 target) {
        // The position is set before the velocity is calculated, and physics is turned on here so
        // the flight stage has gravity acting on it.
        transform.position = source;
        rigid_body.simulated = true;
        rigid_body.velocity = calcBallisticVelocityVector(source, target);
        run = true;
        stage = stage_FLY;
        state_stage = 1;
    }
    //--------------------// Метод расчитывает совю траекторию
    //source - Начальная позиция
    //target - Цель
    private Vector3 calcBallisticVelocityVector(Vector3 source, Vector3 target) {
        // Works out the speed for a 45-degree launch that reaches target. Example: a source at
        // (0,0), a target at (10,-2), gravity magnitude 9.81 and gravityScale 1 give a horizontal
        // distance of 10 and h = -2, a direction of (10,10), a corrected range of 10 + (-2) = 8,
        // and a speed of sqrt(8 * 9.81 / sin 90°) ≈ 8.86.
        Vector3 direction = target - source;
        float h = direction.y;
        direction.y = 0;
        float distance = direction.magnitude;
        float angle = 45 * Mathf.Deg2Rad;
        // Setting y equal to the horizontal distance (tan 45° = 1) tilts direction to 45 degrees
        // and keeps the sign of x, so a target on the left gives a leftward throw.
        direction.y = distance * Mathf.Tan(angle);
        distance += h / Mathf.Tan(angle);

        // Gravity comes from the 3D Physics.gravity magnitude scaled by the 2D body's
        // gravityScale. A target more than the horizontal distance below the source makes the
        // range negative and the square root NaN.
        float velocity = Mathf.Sqrt(distance * Physics.gravity.magnitude * rigid_body.gravityScale / Mathf.Sin(2 * angle));
        return velocity * direction.normalized;
    }
    //--------------------//
    public override void Destroy() {
        GameUIController.PauseDelegate -= PauseDelegate;
    }
    //--------------------//
    public override byte[] SetupState {
        get {
            // A rabbit that has already exploded returns null, so its state is not saved.
            if (blow) {
                return null;
            }

            int flags = 0;
            // Bit 0 of flags holds run; slots 0 to 8 hold flags, position, type, radius, velocity,
            // frame and stage number, in the order the setter reads them back.
            Tools.set(ref flags, 0, run);

            byte[] state = new byte[4];
            Tools.set(ref state, 0, flags);
            Tools.set(ref state, 1, transform.position.x);
            Tools.set(ref state, 2, transform.position.y);
            Tools.set(ref state, 3, (int)rabbit_type);
            Tools.set(ref state, 4, radius_attack);
            Tools.set(ref state, 5, rigid_body.velocity.x);
            Tools.set(ref state, 6, rigid_body.velocity.y);
            Tools.set(ref state, 7, frame);
            Tools.set(ref state, 8, state_stage);
            return state;
        }
        set {
            int flags = Tools.getI(value, 0);
            run = Tools.getB(flags, 0);
            Vector2 position = transform.position;
            position.x = Tools.getF(value, 1);
            position.y = Tools.getF(value, 2);
            transform.position = position;
            rabbit_type = (RABBIT)Tools.getI(value, 3);
            radius_attack = Tools.getF(value, 4);
            rigid_body.velocity = new Vector3(Tools.getF(value, 5), Tools.getF(value, 6));
            frame = Tools.getI(value, 7);
            state_stage = Tools.getI(value, 8);

            // The sprites, effect and damage table are not saved; they are rebuilt here from the
            // saved rabbit type.
            switch (rabbit_type) {
                case RABBIT.GARLIC:
                    active_prepare = AnimGarlic;
                    active_landing = AnimGarlicLanding;
                    effectExplosion = effectExplosionGarlic;
                    damage = BearC1Gun.rabbit_garlic_damage;
                    break;
                case RABBIT.BOMB:
                    active_prepare = AnimBomb;
                    active_landing = AnimBobmLanding;
                    effectExplosion = effectExplosionBomb;
                    damage = BearC1Gun.rabbit_bomb_damage;
                    break;
                case RABBIT.HOLY:
                    active_prepare = AnimHoly;
                    active_landing = AnimHolyLanding;
                    effectExplosion = effectExplosionHoly;
                    damage = BearC1Gun.rabbit_holy_damage;
                    break;
            }
            // The saved stage number is turned back into its handler delegate; only the flight
            // stage also turns physics back on, in line with the pause handler's rule.
            switch (state_stage) {
                case 1:
                    stage = stage_FLY;
                    rigid_body.simulated = true;
                    break;
                case 2:
                    stage = stage_LANDING;
                    break;
                case 3:
                    stage = stage_PREPARE;
                    break;
            }
        }
    }
}
