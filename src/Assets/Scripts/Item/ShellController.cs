/*
 * Flies a shell that is shot with a given velocity and explodes where it reaches ground level. The
 * sprite stays hidden from OnAwake until Shoot or the SetupState setter shows it and turns physics
 * on. Update keeps the shell's right axis along its velocity; below y = 0 it freezes and hides the
 * shell, plays the effect and sound, and calls Blow. Blow deals area damage to characters and
 * bases along a horizontal line and schedules removal. The pause handler turns collisions off
 * while paused and after the explosion.
 */
using UnityEngine;

public class ShellController : Item {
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
    public AudioClip blowClip           // Перем. Хранящая в себе аудио файл
    ;
    private System.Action<bool> PauseDelegate       // Делегат паузы
    ;

    private bool blow           // Если снаряад заблоил?
    ;
    //--------------------// Функция запуска
    public override void OnAwake() {
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        box_collider = transform.GetComponent<BoxCollider2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        // The shell stays invisible until Shoot or a restored state turns the renderer on.
        sprite_renderer.enabled = false;
        
        // Если Пауза, то не обсчитывать коллизии снаряда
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
        // Если не блоил снаряд
        if (!blow) {
            // Points the right axis along the velocity, so the sprite's nose is expected to face
            // +x.
            transform.right = rigid_body.velocity.normalized;
            if (transform.position.y < 0) {     // При дотрагивании до земли взрывать снаряд
                blow = true;
                GameObject effect = Instantiate(effect_blow, new Vector3(transform.position.x, 0, 0), Quaternion.identity);
                effect.GetComponent<ParticleController>().Play(0f, 5f);
                transform.position = new Vector3(transform.position.x, 0, 0);
                rigid_body.velocity = Vector3.zero;
                rigid_body.simulated = false;
                box_collider.enabled = false;
                sprite_renderer.sprite = null;
                SoundManager.PlaySound(audio_source, blowClip);
                // Blow runs after the shell is snapped to y = 0 and disabled, so its damage line
                // is measured from the ground point.
                Blow();
            }
        }
    }
    //--------------------//
    private void Blow() {
        // Removal waits 2 seconds so the explosion clip played just before Blow is not cut off.
        Destroy(transform.gameObject, 2f);
        // The line is cast at the fixed height character_height_half, not relative to the shell,
        // and covers x ± damage_shell_radius.
        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - BearC2Captain.damage_shell_radius, CharacterController.character_height_half), Vector2.right, BearC2Captain.damage_shell_radius * 2, CharacterController.BASE_LAYER);
        foreach (RaycastHit2D hit in hits) {
            if (hit.collider.gameObject.layer == Tools.LAYER_CHARACTER && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
                CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();      // Получення компоненту CharacterController
                if (enemy_character != null) {      // Если компонент получен. То отправляем урон
                    // Example: with damage_shell [6, 9, 15], a character of index 1 and an upgrade
                    // value of 3, the hit is 9 + 3 = 12; a base takes the last entry, 15 + 3 = 18.
                    int damage = BearC2Captain.damage_shell[enemy_character.Settings.index] + BearC2Captain.value_upgrade_damage_shell;      // Считаем урон
                    enemy_character.Hit(damage);    // Отправляем урон для врага
                }
            } else if (hit.collider.gameObject.layer == Tools.LAYER_BASE) {
                Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();      // Получаем компонент Base
                if (enemy_base != null) {      // Если был получен. То отправляем ему урон
                    int damage = BearC2Captain.damage_shell[BearC2Captain.damage_shell.Length - 1] + BearC2Captain.value_upgrade_damage_shell;      // <- Нанесение урона снаряда по вражеской базе
                    enemy_base.Hit(damage);     // Отправляем базе урон
                }
            }
        }
    }
    //--------------------// Метод запускает снаряд
    // Velocity_Direction - Вектор направления
    // Position - Вектор позиции
    public void Shoot(Vector3 velocity, Vector2 position) {
        // The sprite is shown and the position set before physics starts, so the shell does not
        // appear at its old position.
        sprite_renderer.enabled = true;
        transform.position = position;
        rigid_body.simulated = true;
        rigid_body.velocity = velocity;
    }
    //--------------------//
    public override void Destroy() {
        GameUIController.PauseDelegate -= PauseDelegate;
    }
    //--------------------//
    public override byte[] SetupState {
        get {
            // An exploded shell returns null and its state is not saved.
            if (blow) {
                return null;
            }
            byte[] state = new byte[4];

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);
            Tools.set(ref state, 2, rigid_body.velocity.x);
            Tools.set(ref state, 3, rigid_body.velocity.y);

            return state;
        }
        set {
            transform.position = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));
            rigid_body.velocity = new Vector2(Tools.getF(value, 2), Tools.getF(value, 3));
            // Restoring a state also shows the sprite and turns physics on, as Shoot does, because
            // a shell that was saved in flight had not exploded.
            sprite_renderer.enabled = true;
            rigid_body.simulated = true;
        }
    }
}
