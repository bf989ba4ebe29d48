/*
 * Moves a rocket that falls under physics toward a randomly shifted ground target and explodes it
 * on reaching ground level. The caller gives drop a source and a target, and drop sets the launch
 * velocity using helpers on Tools. Update keeps the nose along the velocity; when y drops below 0,
 * it freezes and hides the rocket, plays the effect and sound, and runs Blow, which damages
 * characters and bases along a horizontal line. The pause handler and SetupState are the same kind
 * of hooks the other projectiles use.
 */
using UnityEngine;

public class RocketController : Item {
    //--------------------// Дополнительные переменные
    public GameObject effect_blow       // Эффект взрыва
    ;
    private Rigidbody2D rigid_body      // Компонент Rigidbody2D
    ;
    private BoxCollider2D box_collider  // Компонент BoxCollider2D
    ;
    private SpriteRenderer sprite_renderer  // Компонент SpriteRenderer
    ;
    private AudioSource audio_source    // Компонент AudioSource
    ;
    public AudioClip blowClip           // Звук взрыва
    ;
    //--------------------// Делегат паузы
    private System.Action<bool> PauseDelegate;
    //--------------------//
    private bool blow                   // Флаг, отвечающий за проверку взорвалась ли ракета
    ;
    private float injury_frequency_timer, injury_duration_timer;                // Таймер продолжительности действия ракеты
    //--------------------// Функция запуска
    public override void OnAwake() {
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        box_collider = transform.GetComponent<BoxCollider2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();

        // Если Пауза, то не обсчитывать коллизии ракеты
        PauseDelegate = (pause) =>
        {
            // Collisions stay off while paused and for good once the rocket has exploded.
            rigid_body.simulated = !pause && !blow;
        };

        GameUIController.PauseDelegate += PauseDelegate;
    }
    //--------------------//
    //При вызове функции сбрасывает ракету
    //source - Начальная позиция
    //target - Цель
    public void drop(Vector3 source, Vector3 target) {
        transform.position = source;
        rigid_body.simulated = true;
        // Random.value is in [0,1], so the target moves sideways by -5 to +5 units, which scatters
        // a volley.
        float offset_x = (Random.value - 0.5f) * 10;
        target.x += offset_x;
        float velocity = Tools.GetMaxVelocity((target - source).magnitude);
        float angle = Tools.CalcAngle(false, rigid_body.gravityScale, velocity, source, target);
        // The angle is in degrees, because it is applied through Quaternion.Euler to the right
        // vector, and the result is scaled to the chosen speed.
        rigid_body.velocity = (Quaternion.Euler(0, 0, angle) * Vector3.right).normalized * velocity;
    }
    //--------------------//
    private void Update() {
        if (GameUIController.Pause)
            return;

        if (!blow) {
            // Points the rocket's up axis along its current velocity so the sprite follows the
            // arc.
            transform.up = rigid_body.velocity.normalized;
            if (transform.position.y < 0) {
                blow = true;
                GameObject effect = Instantiate(effect_blow, new Vector3(transform.position.x, 0, 0), Quaternion.identity);
                effect.GetComponent<ParticleController>().Play(0f, 5f);
                // The rocket is snapped onto y = 0 before Blow runs, so the damage line in Blow is
                // cast at height 2 above the ground.
                transform.position = new Vector3(transform.position.x, 0, 0);
                rigid_body.velocity = Vector3.zero;
                rigid_body.simulated = false;
                box_collider.enabled = false;
                sprite_renderer.sprite = null;
                SoundManager.PlaySound(audio_source, blowClip);
                Blow();
            }
        } else {
            // After the explosion, the object is removed on a 2-second delay so the blast sound on
            // its AudioSource can finish.
            Destroy(transform.gameObject, 2f);
        }
    }
    //--------------------//
    private void Blow () {
        // The damage line runs from x - rocket_damage_radius to x + rocket_damage_radius, which is
        // 2 * rocket_damage_radius long.
        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - BearC2Katiusha.rocket_damage_radius, transform.position.y + 2f), Vector2.right, BearC2Katiusha.rocket_damage_radius * 2, CharacterController.BASE_LAYER);
        foreach (RaycastHit2D hit in hits) {
            if (hit.collider.gameObject.layer == Tools.LAYER_CHARACTER && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
                CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();      // Получили компонент CharacterController
                if (enemy_character != null) {
                    // Example: with a damage table of [5, 8, 12], a character of index 0 and an
                    // upgrade value of 2, the hit is 5 + 2 = 7; a base takes the last entry, 12 +
                    // 2 = 14.
                    int damage = BearC2Katiusha.settings.damage[enemy_character.Settings.index] + BearC2Katiusha.value_upgrade_damage;      // Считаем урон
                    enemy_character.Hit(damage);    // Отправляем урон для врага
                }
            }else if (hit.collider.gameObject.layer == Tools.LAYER_BASE) {
                // Если ракета попала в базу врага
                Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();      // Взяли ссылку на компонент Base
                if (enemy_base != null) {      // Если есть, то отправляем ему урон
                    int damage = BearC2Katiusha.settings.damage[BearC2Katiusha.settings.damage.Length - 1] + BearC2Katiusha.value_upgrade_damage;      // <- Нанесение урона ракетой по вражеской базе
                    enemy_base.Hit(damage);     // Отправляем базе урон
                }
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
            // Only the position is saved, in slots 0 and 1; the setter restores just that
            // position.
            byte[] state = new byte[4];

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);

            return state;
        }
        set {
            transform.position = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));
        }
    }
}
