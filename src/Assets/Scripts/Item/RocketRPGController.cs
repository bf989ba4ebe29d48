/*
 * Flies a homing rocket that explodes when it touches a trigger collider or after 3 seconds of
 * flight. Shoot sets the target, the facing and the launch speed. While a target is set, Update
 * turns the rocket toward it at a fixed rate and a fixed speed. Blow is the single explosion
 * routine used by both the timeout and the trigger, and only trigger hits on the enemy layer deal
 * damage. SetupState saves the flight and refers to the target by instance id, which the setter
 * matches against the bear list.
 */
using UnityEngine;

public class RocketRPGController : Item {
    //--------------------// Дополнительные переменные
    public GameObject effect_blow       // Эффект взрыва
    ;
    private Rigidbody2D rigid_body      // Rigidbody2D компонент
    ;
    private BoxCollider2D box_collider  // BoxCollider2D компонент
    ;
    private SpriteRenderer sprite_renderer  // SpriteRenderer компонент
    ;
    private AudioSource audio_source    //  AudioSource компонент
    ;
    public AudioClip blowClip           // Аудио звук взрыва
    ;
    private System.Action<bool> PauseDelegate;
    //--------------------// Переменные для mutiplayer
    private bool blow                   // bool значение, проверка взорвалась ли ракета
    ;
    /// <summary>
    /// Counts flight time from the first unpaused Update; paused frames are not counted.
    /// </summary>
    private float life_timer            // Таймер продолжительности жизни ракеты
    ;
    /// <summary>
    /// The target can be null, in which case the rocket keeps whatever velocity it was given and
    /// does not steer.
    /// </summary>
    private Transform target            // Переменная хранения трансформа цели
    ;
    //--------------------// Функция запуска
    public override void OnAwake() {
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        box_collider = transform.GetComponent<BoxCollider2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();

        // Если Пауза, то не обсчитывать коллизии ракеты
        PauseDelegate = (pause) =>
        {
            rigid_body.simulated = !pause && !blow;
        };

        GameUIController.PauseDelegate += PauseDelegate;
    }
    //--------------------//
    private void Update() {
        if (GameUIController.Pause)
            return;

        if (!blow) {
            life_timer += Time.deltaTime;
            if (life_timer > 3) {   // Если таймер дошел до 3. То взорвать ракету
                Blow();         // Взрываем ракету
                return;
            }
            // Если есть цель
            if (target != null) {
                Vector2 target_direction = (target.position - transform.position).normalized;
                // Signed angle from the rocket's up axis to the line toward the target; a positive
                // angle means the target is counter-clockwise.
                float angle_to_target = Vector2.SignedAngle(transform.up, target_direction);      // угол между ракетой и целью
                Vector2 direction = transform.up;
                // A ±1 degree dead band stops the rocket from swinging back and forth once it
                // points at the target. Outside it, the rocket turns 50 degrees per second, for
                // example 1 degree in a 0.02-second frame.
                if (angle_to_target < -1) {
                    direction = Quaternion.Euler(0f, 0f, -50 * Time.deltaTime) * transform.up;
                } else if (angle_to_target > 1) {
                    direction = Quaternion.Euler(0f, 0f, 50 * Time.deltaTime) * transform.up;
                }
                
                transform.up = direction;
                // While homing, the speed is held at 15 no matter what launch speed Shoot gave.
                rigid_body.velocity = direction * 15f;
            }
        }
    }
    //--------------------//
    private void Blow() {
        blow = true;
        // Destroy is delayed by 2 seconds so the explosion sound on this object's AudioSource can
        // play while the sprite and physics are already off.
        Destroy(transform.gameObject, 2f);
        GameObject effect = Instantiate(effect_blow, new Vector3(transform.position.x, transform.position.y, 0), Quaternion.identity);
        effect.GetComponent<ParticleController>().Play(0f, 5f);
        rigid_body.velocity = Vector3.zero;
        rigid_body.simulated = false;
        box_collider.enabled = false;
        sprite_renderer.sprite = null;
        SoundManager.PlaySound(audio_source, blowClip, 0.5f, 0f, false, true);
    }
    //--------------------//
    public void Shoot(Transform target, Vector2 direction) {
        this.target = target;
        this.transform.up = direction;
        rigid_body.simulated = true;
        box_collider.enabled = true;
        // The direction is used unnormalized, so its length multiplies rocket_velocity.
        rigid_body.velocity = direction * VampireC2Assault.rocket_velocity;
    }
    //--------------------//
    private void OnTriggerEnter2D(Collider2D collision) {
        // Any trigger contact explodes the rocket, but only an enemy-layer collider with a
        // CharacterController takes damage: the base rocket damage plus the assault upgrade and
        // the officer bonus.
        Blow();
        if (collision.gameObject.layer == Tools.LAYER_ENEMY) {
            CharacterController enemy_character = collision.transform.GetComponent<CharacterController>();      // Получили компонент CharacterController
            if (enemy_character != null) {      // Если было попадание в CharacterController
                enemy_character.Hit(VampireC2Assault.rocket_damage + VampireC2Assault.upgrade_damage_value + VampireC2Officer.extra_damage);   // Наносим урон
            }
        }
    }
    //--------------------//
    public override void Destroy() {
        GameUIController.PauseDelegate -= PauseDelegate;
    }
    //--------------------//
    public override byte[] SetupState {
        get {
            if (blow) {
                return null;
            }
            byte[] state = new byte[4];

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);
            Tools.set(ref state, 2, life_timer);
            Tools.set(ref state, 3, rigid_body.velocity.x);
            Tools.set(ref state, 4, rigid_body.velocity.y);
            Tools.set(ref state, 5, transform.up.x);
            Tools.set(ref state, 6, transform.up.y);
            // The target is saved as its GameObject instance id, with 0 when there is no target.
            Tools.set(ref state, 7, target != null ? target.gameObject.GetInstanceID() : 0);

            return state;
        }
        set {
            // The setter turns physics and the collider back on, as Shoot does.
            life_timer = Tools.getF(value, 2);
            transform.position = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));
            rigid_body.velocity = new Vector2(Tools.getF(value, 3), Tools.getF(value, 4));
            transform.up =  new Vector2(Tools.getF(value, 5), Tools.getF(value, 6));
            rigid_body.simulated = true;
            box_collider.enabled = true;
            int target_id = Tools.getI(value, 7);
            // The saved id is compared with each bear's gameObjectIdOld, and the first match
            // becomes the target; with no match, target keeps its earlier value.
            foreach (CharacterController unit in LevelManager.list_bears) {
                if (unit.gameObjectIdOld == target_id) {
                    target = unit.transform;
                    break;
                }
            }
        }
    }
}
