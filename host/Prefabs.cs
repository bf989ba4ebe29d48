/*
 * Builds the registry of prefabs the game loads by name. BuildAll empties the shared collections,
 * then runs the builders in a fixed order. Each builder registers its objects in All through
 * Prefab, and later builders fetch earlier ones with Get, which throws on an unknown name.
 * ItemPrefabs works from a table of specs. For each item it adds child objects, sets the named
 * effect fields, fills the remaining empty GameObject fields with effect_blow through reflection,
 * and turns colliders into triggers for controllers that handle OnTriggerEnter2D. It also sets the
 * layer collisions between each side's projectiles and its own units and base.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The prefabs and resources the game instantiates or loads, built from tables.
    // A prefab is made with Engine.CreatePrefab: it never wakes or updates itself, GameObject.Find skips it, it survives
    // scene loads, and Instantiate makes live copies of it.
    public static partial class Prefabs
    {
        /// <summary>
        /// Keyed by prefab name; registering a name again replaces the earlier entry.
        /// </summary>
        public static readonly Dictionary<string, GameObject> All = new Dictionary<string, GameObject>();
        public static readonly List<GameObject> Characters = new List<GameObject>();
        /// <summary>
        /// Items are added in table order, and Scenes.Battle copies this list into
        /// LevelManager.prefabsItem.
        /// </summary>
        public static readonly List<GameObject> Items = new List<GameObject>();

        // Frames in each sprite sequence of a unit, and sequences per unit (the largest index used is a STATUS value, ≤ 17).
        public const int Frames = 14;
        /// <summary>
        /// 18 covers sequence indices 0 to 17.
        /// </summary>
        public const int Sequences = 18;
        public const int UnitClips = 8;

        /// <summary>
        /// Physics layers: the item layers are used by the collision rules in ItemPrefabs and
        /// assigned through Prefab.
        /// </summary>
        public const int BEAR = 8, VAMPIRE = 9, BEAR_BASE = 10, VAMPIRE_BASE = 11, BEAR_ITEM = 12, VAMPIRE_ITEM = 13, OBJECT = 14;

        /// <summary>
        /// Short aliases for the component types passed to Prefab and Build.At.
        /// </summary>
        private static readonly Type SR = typeof(SpriteRenderer);
        private static readonly Type PS = typeof(ParticleSystem);
        private static readonly Type PC = typeof(ParticleController);
        private static readonly Type AS = typeof(AudioSource);
        private static readonly Type RB = typeof(Rigidbody2D);
        private static readonly Type BOX = typeof(BoxCollider2D);
        private static readonly Type CIRCLE = typeof(CircleCollider2D);
        private static readonly Type IMG = typeof(Image);
        private static readonly Type BTN = typeof(Button);
        private static readonly Type TXT = typeof(Text);

        /// <summary>
        /// The non-UI overload: the prefab gets no RectTransform.
        /// </summary>
        public static GameObject Prefab(string name, int layer, params Type[] components)
        {
            return Prefab(name, false, layer, components);
        }

        public static GameObject Prefab(string name, bool ui, int layer, params Type[] components)
        {
            GameObject go = Engine.CreatePrefab(name);
            // For UI prefabs the RectTransform is added before any listed component.
            if (ui) go.AddComponent<RectTransform>();
            go.layer = layer;
            Build.Add(go, components);
            // Registration is what lets Get, and so later builders and scenes, reach the prefab.
            All[name] = go;
            return go;
        }

        public static GameObject Get(string name)
        {
            GameObject go;
            // A builder that asks for a prefab not yet built fails here with the missing name,
            // instead of storing null.
            if (!All.TryGetValue(name, out go)) throw new InvalidOperationException("host: no prefab " + name);
            return go;
        }

        public static void BuildAll()
        {
            // Clearing first lets BuildAll run again, for example once per Install, without piling
            // duplicate entries into Characters and Items.
            All.Clear();
            Characters.Clear();
            Items.Clear();

            // Effects come first because ItemPrefabs and FillPrefabFields fetch effect prefabs
            // with Get.
            Effects();
            ItemPrefabs();
            Units();
            Guards();
            Bases();
            MenuPrefabs();
            Assets();
        }

        // ---------------------------------------------------------------- effects
        private static void Effects()
        {
            // Each of these sixteen effects gets a ParticleController and a ParticleSystem.
            foreach (string n in new[] { "effect_blood", "effect_teleport", "effect_blow", "effect_smoke", "effect_aura", "effect_heal",
                                         "effect_charm", "effect_cast", "effect_metamorphose", "effect_upgrade", "effect_shock_wave",
                                         "effect_drain", "effect_love", "effect_gas", "effect_fire", "effect_death" })
                Prefab(n, 0, PC, PS);
            // The gas cloud also gets a child named "ground".
            Build.At(Prefab("effect_gas_cloud", 0, PC, PS), "ground");
            Prefab("effect_sunrise", 0, PS);                       // a bare ParticleSystem (Magus, Engineer)
            Prefab("effect_garlic_smoke", 0, PS);                  // GarlicController.effectSmoke: a ParticleSystem, not a ParticleController
            Prefab("effect_recruit", 0, typeof(RecruitController), PS);
            // officer_gas must follow the loop above, because it fetches effect_gas with Get.
            Build.Set(Prefab("officer_gas", 0, typeof(OfficerGasController)).GetComponent<OfficerGasController>(), "gas_effect", Get("effect_gas"));
            // the commando target button the Captain and Bunny put over a vampire (a world-space canvas of its own)
            Prefab("commando_target", true, 0, typeof(Canvas), IMG, BTN, typeof(CommandoTargetHandler));
            // floating damage / heal number
            GameObject hp = Prefab("health_point", true, 0, typeof(Canvas), typeof(HealthPointController));
            Build.At(hp, "Text", TXT);
        }

        // ---------------------------------------------------------------- items (LevelManager.prefabsItem)
        private class ItemSpec
        {
            /// <summary>
            /// children are child object names; effects are "field=prefab" pairs.
            /// </summary>
            public string name; public int layer; public Type[] types; public string[] children; public string[] effects;
        }

        private static ItemSpec I(string name, int layer, Type[] types, string[] children = null, string[] effects = null)
        {
            // Missing lists become empty arrays, so the loops in ItemPrefabs need no null checks.
            return new ItemSpec { name = name, layer = layer, types = types, children = children ?? new string[0], effects = effects ?? new string[0] };
        }

        private static void ItemPrefabs()
        {
            ItemSpec[] items = {
                I("Stone",        BEAR_ITEM,    new[] { typeof(StoneController), AS, RB, CIRCLE, SR }),
                I("Garlic",       BEAR_ITEM,    new[] { typeof(GarlicController), AS, RB, CIRCLE, SR }, null, new[] { "effectSmoke=effect_garlic_smoke" }),
                I("Bomb",         BEAR_ITEM,    new[] { typeof(BombController), AS, RB, CIRCLE, SR }),
                I("Arrow",        BEAR_ITEM,    new[] { typeof(ArrowController), AS, RB, BOX, SR }),
                I("Rabbit",       BEAR_ITEM,    new[] { typeof(RabbitController), AS, RB, SR }),
                I("Barrel",       BEAR_ITEM,    new[] { typeof(BarrelController), AS, SR, RB }),
                I("Cannonball",   BEAR_ITEM,    new[] { typeof(CannonballController), AS, RB, CIRCLE, SR }),
                I("Shuriken",     BEAR_ITEM,    new[] { typeof(ShurikenController), AS, RB, CIRCLE, SR, PS }),
                I("GasGrenade",   BEAR_ITEM,    new[] { typeof(GasGrenadeController), AS, RB, CIRCLE, SR }, null, new[] { "effect_smoke=effect_gas_cloud" }),
                I("Molotov",      BEAR_ITEM,    new[] { typeof(MolotovController), PS, AS, RB, CIRCLE, SR }, null, new[] { "wall_of_fire=effect_fire" }),
                I("NuclearBomb",  BEAR_ITEM,    new[] { typeof(NuclearBombController), AS, SR, RB }),
                I("HomingMissile",BEAR_ITEM,    new[] { typeof(HomingMissilesController), AS, SR }, new[] { "exhaust" }),
                I("Shell",        BEAR_ITEM,    new[] { typeof(ShellController), AS, RB, BOX, SR }),
                I("Rocket",       BEAR_ITEM,    new[] { typeof(RocketController), AS, RB, BOX, SR }),
                I("Bullet",       0,            new[] { typeof(BulletController), SR }),
                I("Bolt",         VAMPIRE_ITEM, new[] { typeof(BoltController), AS, RB, BOX, SR }),
                I("Meteor",       VAMPIRE_ITEM, new[] { typeof(MeteorController), SR, CIRCLE, RB }),
                I("Tornado",      VAMPIRE_ITEM, new[] { typeof(TornadoController), PC }, new[] { "particle master" }),
                I("Plasma",       VAMPIRE_ITEM, new[] { typeof(PlasmaController) }, new[] { "lines", "bubble" }),
                I("HandGrenade",  VAMPIRE_ITEM, new[] { typeof(HandGrenadeController), AS, RB, BOX, SR }),
                I("RocketRPG",    VAMPIRE_ITEM, new[] { typeof(RocketRPGController), AS, RB, BOX, SR }),
                I("LifeCapsule",  VAMPIRE_ITEM, new[] { typeof(LifeCapsuleController), BOX, RB }),
                I("Dynamite",     VAMPIRE_ITEM, new[] { typeof(DynamiteController), AS }, new[] { "Sprite" }),
                I("Mine",         VAMPIRE_ITEM, new[] { typeof(MineController), AS, BOX }, new[] { "Sprite" }),
            };
            // the project's layer collision matrix: a side's projectiles pass through its own units and base
            Physics2D.IgnoreLayerCollision(BEAR_ITEM, BEAR);
            // Each side's items ignore both that side's unit layer and its base layer. Bullet sits
            // on layer 0, so these rules do not apply to it.
            Physics2D.IgnoreLayerCollision(BEAR_ITEM, BEAR_BASE);
            Physics2D.IgnoreLayerCollision(VAMPIRE_ITEM, VAMPIRE);
            Physics2D.IgnoreLayerCollision(VAMPIRE_ITEM, VAMPIRE_BASE);
            foreach (ItemSpec spec in items)
            {
                GameObject go = Prefab(spec.name, spec.layer, spec.types);
                foreach (string child in spec.children)
                {
                    // children of items: "Sprite" draws, "exhaust" is an effect, the rest are particle systems
                    Type t = child == "Sprite" ? SR : (child == "exhaust" ? PC : PS);
                    // "exhaust" gets both a ParticleController and a ParticleSystem, while
                    // Plasma's "lines" and "bubble" each get only a ParticleSystem.
                    Build.At(go, child, child == "exhaust" ? new[] { PC, PS } : new[] { t });
                }
                // The first listed type is the item's controller; effect fields and the default
                // fill apply to it alone.
                Component item = go.GetComponent(spec.types[0]);
                foreach (string e in spec.effects)
                {
                    string[] kv = e.Split('=');
                    // "effectSmoke=effect_garlic_smoke" sets GarlicController's effectSmoke field
                    // to the effect_garlic_smoke prefab.
                    Build.Set(item, kv[0], Get(kv[1]));
                }
                // This runs after the explicit effects, so those are kept and only fields still
                // empty receive effect_blow.
                FillPrefabFields(item, "effect_blow");
                // a projectile that hits through OnTriggerEnter2D flies with a trigger collider
                if (spec.types[0].GetMethod("OnTriggerEnter2D", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)
                    foreach (Collider2D c in go.GetComponents<Collider2D>()) c.isTrigger = true;
                Items.Add(go);
            }
        }

        // Every GameObject field of a game component still empty gets the named prefab (the effects of items and units).
        private static void FillPrefabFields(Component c, string prefab)
        {
            // The walk goes from the concrete type up to, but not including, MonoBehaviour.
            // DeclaredOnly reads each class's own fields, including private ones, exactly once.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                                                                       System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType != typeof(GameObject)) continue;
                    // Only fields Unity would serialize are filled: public ones or those marked
                    // [SerializeField].
                    if (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) continue;
                    // A field that already holds a prefab is left as it is.
                    if ((GameObject)f.GetValue(c) != null) continue;
                    f.SetValue(c, Get(prefab));
                }
            }
        }
    }
}
