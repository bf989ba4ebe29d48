/*
 * Builds the character prefabs in code and registers the bases. Units describes each unit as a
 * UnitSpec row and passes every row to BuildUnit. BuildUnit adds colliders, a kinematic body,
 * child objects, a CharAssetManager filled by name, and shared effect fields, then adds the result
 * to Characters. Guards builds the tower guards and the artillery. Bases builds twelve Base
 * prefabs whose guard and artillery are fetched by the names Guards gives them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The 37 characters, named as their CharacterSettings.name: the CharacterController units (LevelManager.prefabsCharacter)
    // and the four base guards.
    public static partial class Prefabs
    {
        /// <summary>
        /// One row of the unit table, holding what BuildUnit needs to make one character prefab.
        /// </summary>
        private class UnitSpec
        {
            /// <summary>
            /// The layer and tag are worked out by U from the name; they are not written in the
            /// table.
            /// </summary>
            public string name; public Type type; public int layer; public string tag;
            public string[] children;     // "path" or "path:SpriteRenderer"
            public string[] objects;      // CharAssetManager.gameObjects, by prefab name
        }

        /// <summary>
        /// A null children list becomes an empty array, so BuildUnit can loop over it. With no
        /// trailing names, params gives an empty objects array, never null.
        /// </summary>
        private static UnitSpec U(string name, Type type, string[] children, params string[] objects)
        {
            bool bear = name.StartsWith("B") && name != "BC2_Deserter";   // the Deserter is a bear gone over to the vampires
            // the Deserter walks hidden (layer 15: only the Gunner's deserter detection sees it); the commando Bunny is a
            // target only the vampire Sniper's bunny-kill upgrade shoots (layer 16, its mask 66816)
            int layer = name == "BC2_Deserter" ? 15 : name == "BC2_Bunny" ? 16 : bear ? BEAR : VAMPIRE;
            // Examples: "BC2_Deserter" gets layer 15 and tag "Vampire", since the bear flag is
            // false. "BC2_Bunny" gets bear true, layer 16 and tag "Bear". "VC1_Wolf" gets VAMPIRE
            // and "Vampire".
            return new UnitSpec { name = name, type = type, layer = layer, tag = bear ? "Bear" : "Vampire",
                                  children = children ?? new string[0], objects = objects };
        }

        /// <summary>
        /// C# allows only one params parameter, and it must be last. This helper lets a row write
        /// its children inline while the object names fill U's params.
        /// </summary>
        private static string[] Ch(params string[] c) { return c; }

        private static void Units()
        {
            // The order of the rows does not matter here, because the two loops below decide the
            // build order.
            UnitSpec[] units = {
                // campaign 1 bears
                U("BC1_Box",      typeof(BearC1Box),      null),
                U("BC1_Mace",     typeof(BearC1Mace),     null),
                U("BC1_Chinese",  typeof(BearC1Chinese),  Ch("drop_point"), "Garlic", "Bomb", "Stone"),
                U("BC1_Archer",   typeof(BearC1Archer),   Ch("ap_horisontal", "ap_arc"), "Arrow"),
                U("BC1_Shield",   typeof(BearC1Shield),   null),
                U("BC1_Gun",      typeof(BearC1Gun),      Ch("gun_pos", "dynamite"), "Rabbit", "effect_death"),
                U("BC1_Fly",      typeof(BearC1Fly),      Ch("barrel_pos:SpriteRenderer"), "Barrel"),
                U("BC1_Magus",    typeof(BearC1Magus),    Ch("staff:SpriteRenderer"), "effect_sunrise", "effect_aura", "effect_heal"),
                // campaign 1 vampires
                U("VC1_Claws",    typeof(VampireC1Claws),    null),
                U("VC1_Lance",    typeof(VampireC1Lance),    null),
                U("VC1_Scythe",   typeof(VampireC1Scythe),   null),
                U("VC1_Crossbow", typeof(VampireC1Crossbow), Ch("crowssbow_pos"), "Bolt"),
                U("VC1_Seductive",typeof(VampireC1Seductive),Ch("cast_pos"), "effect_cast", "effect_charm", "effect_metamorphose", "effect_upgrade"),
                U("VC1_Wolf",     typeof(VampireC1Wolf),     Ch("BearSoul:SpriteRenderer"), "effect_shock_wave"),
                U("VC1_BadSoul",  typeof(VampireC1Badsoul),  Ch("hand"), "effect_drain"),
                U("VC1_Magician", typeof(VampireC1Magician), null, "Meteor", "Tornado", "Plasma"),
                // campaign 2 bears
                U("BC2_Box",      typeof(BearC2Box),      Ch("place:BoxCollider2D"), "effect_shock_wave"),
                U("BC2_Pitcher",  typeof(BearC2Pitcher),  Ch("drop_point"), "Shuriken", "GasGrenade", "Molotov"),
                U("BC2_Captain",  typeof(BearC2Captain),  Ch("muzzle_gun"), "Bullet", "BC2_Bunny", "commando_target"),
                U("BC2_Sniper",   typeof(BearC2Sniper),   Ch("muzzle"), "Bullet"),
                U("BC2_Shield",   typeof(BearC2Shield),   Ch("muzzle"), "Bullet"),
                U("BC2_Engineer", typeof(BearC2Engineer), null, "effect_sunrise", "effect_aura", "effect_heal"),
                U("BC2_Plane",    typeof(BearC2Plane),    Ch("bomb_position", "gas_emiter"), "effect_gas_cloud", "effect_blow", "NuclearBomb"),
                U("BC2_Katiusha", typeof(BearC2Katiusha), Ch("muzzle_top", "muzzle_bottom"), "HomingMissile"),
                U("BC2_Deserter", typeof(BearC2Deserter), Ch("muzzle", "dynamite"), "Bullet", "Dynamite"),
                // campaign 2 vampires
                U("VC2_Syringes", typeof(VampireC2Syringes), Ch("capsule"), "LifeCapsule"),
                U("VC2_Assault",  typeof(VampireC2Assault),  Ch("gun_muzzle", "rpg_front_muzzle", "rpg_up_muzzle", "grenade_muzzle"), "Bullet", "HandGrenade", "RocketRPG"),
                U("VC2_Recruiter",typeof(VampireC2Recruiter),Ch("muzzle_one", "muzzle_two"), "Bullet", "effect_recruit", "BC2_Deserter"),
                U("VC2_Officer",  typeof(VampireC2Officer),  Ch("muzzle", "melee", "gas_power:SpriteRenderer"), "Bullet", "officer_gas", "effect_gas", "effect_charm", "effect_love"),
                U("VC2_Tesla",    typeof(VampireC2Tesla),    Ch("Lightning", "Lightning/line_1:LightningBoltScript", "Lightning/line_2:LightningBoltScript",
                                                                "Lightning/line_3:LightningBoltScript", "Lightning/line_4:LightningBoltScript")),
                U("VC2_Plane",    typeof(VampireC2Plane),    Ch("Sprite/gun_pos:SpriteRenderer"), "effect_blow", "Bullet"),
                U("VC2_Sniper",   typeof(VampireC2Sniper),   Ch("muzzle"), "Bullet", "Mine"),
            };
            // the Bunny comes first: the Captain and the Deserter's users refer to it / to the Deserter by prefab
            BuildUnit(U("BC2_Bunny", typeof(BearC2Bunny), Ch("muzzle"), "Bullet", "Mine", "commando_target"));
            // The first pass builds only the Deserter.
            foreach (UnitSpec u in units) if (u.name == "BC2_Deserter") BuildUnit(u);
            // The second pass builds every other row, so each spec is built exactly once.
            foreach (UnitSpec u in units) if (u.name != "BC2_Deserter") BuildUnit(u);
        }

        private static void BuildUnit(UnitSpec u)
        {
            // The lines below read these components back with GetComponent, so each type they
            // fetch must be in this list.
            GameObject go = Prefab(u.name, u.layer, u.type, AS, typeof(CharAssetManager), BOX, typeof(CapsuleCollider2D), RB);
            go.tag = u.tag;
            // queue body (skipped by rays) and hit body (what weapons and rays hit), character_height_half = 1.75
            BoxCollider2D box = go.GetComponent<BoxCollider2D>();
            // The box is 4 wide and 3.5 tall, raised by half its height (1.75). Its bottom edge
            // therefore sits on the object's origin: 1.75 − 3.5/2 = 0.
            box.size = new Vector2(4f, 3.5f);
            box.offset = new Vector2(0f, 1.75f);
            if (u.name == "BC2_Bunny") box.isTrigger = true;   // the parachuting commando kills what it touches (OnTriggerEnter2D)
            CapsuleCollider2D capsule = go.GetComponent<CapsuleCollider2D>();
            // The capsule has the same height and lift as the box but only half its width.
            capsule.size = new Vector2(2f, 3.5f);
            capsule.offset = new Vector2(0f, 1.75f);
            Rigidbody2D body = go.GetComponent<Rigidbody2D>();
            // A kinematic body with no gravity is not moved by forces; it moves only when its
            // position is set.
            body.isKinematic = true;
            body.gravityScale = 0f;

            Build.At(go, "Sprite", SR);
            GameObject bar = Build.At(go, "life_bar", typeof(Canvas));
            Build.At(go, "life_bar/lifes", IMG);
            foreach (string c in u.children)
            {
                // Example: "Lightning/line_1:LightningBoltScript" splits into the path
                // "Lightning/line_1" and the LightningBoltScript type. "drop_point" has one part,
                // so t stays null and a plain child is made.
                string[] pc = c.Split(':');
                Type t = pc.Length > 1 ? ComponentType(pc[1]) : null;
                if (t == null) Build.At(go, pc[0]); else Build.At(go, pc[0], t);
            }
            // the Box's spot on the ground while it jumps: an object the characters behind it stop at (Layers.OBJECT)
            if (u.name == "BC2_Box") go.transform.Find("place").gameObject.layer = OBJECT;
            if (u.name == "BC1_Fly" || u.name == "BC2_Plane")
            {
                // the tap button over the flyer: a persistent OnClick to CharacterController.OnCick (sic)
                GameObject canvas = Build.At(go, "Canvas", typeof(Canvas));
                GameObject button = Build.At(canvas, "Button", IMG, BTN);
                // The click handler is looked up on the unit's own script (u.type), by method
                // name.
                Build.OnClick(button, go.GetComponent(u.type), "OnCick");
                if (u.name == "BC1_Fly") TipTexts(Tip(button, "ftu_modul").gameObject, "", "ftu_game_bear_fly_barrel");
            }

            CharAssetManager assets = go.GetComponent<CharAssetManager>();
            // There is one sequence per index, and its sprites are looked up by name. For example,
            // BC1_Box asks for "BC1_Box_seq0", "BC1_Box_seq1", and so on, Frames each; its sounds
            // are "BC1_Box_snd".
            assets.sequence = new CharAssetManager.SpriteSequence[Sequences];
            for (int i = 0; i < Sequences; i++) assets.sequence[i].sprites = Art.Sprites(u.name + "_seq" + i, Frames);
            assets.audioClips = Art.Clips(u.name + "_snd", UnitClips);
            // gameObjects keeps the order written in the table. For BC1_Chinese, slot 0 is Garlic,
            // 1 is Bomb and 2 is Stone.
            assets.gameObjects = new GameObject[u.objects.Length];
            for (int i = 0; i < u.objects.Length; i++) assets.gameObjects[i] = Get(u.objects[i]);

            // Each unit script gets the same blood, teleport and health-number prefabs, set on
            // fields by name.
            Component cc = go.GetComponent(u.type);
            Build.Set(cc, "effectBlood", Get("effect_blood"));
            Build.Set(cc, "effectTeleport", Get("effect_teleport"));
            Build.Set(cc, "objHealthPoint", Get("health_point"));
            Characters.Add(go);
        }

        /// <summary>
        /// Any name outside these three throws. A misspelt component in a children entry stops the
        /// build instead of quietly making a plain child.
        /// </summary>
        private static Type ComponentType(string name)
        {
            switch (name)
            {
                case "SpriteRenderer": return SR;
                case "BoxCollider2D": return BOX;
                case "LightningBoltScript": return typeof(LightningBoltScript);
            }
            throw new InvalidOperationException("host: unknown component " + name);
        }

        // ---------------------------------------------------------------- base guards
        private static void Guards()
        {
            // The guards are made on layer 0 and get no colliders or body here.
            GameObject cannon = Prefab("BC1_Cannon", 0, typeof(BearC1Cannon), typeof(Animation), AS);
            Build.Clips(cannon, 1f, "bear_cannon_anim_aim", "bear_cannon_anim_shoot");
            Build.At(cannon, "base/cannon/muzzle");
            Build.At(cannon, "shoulder");
            Build.At(cannon, "bear", SR);
            Build.Set(cannon.GetComponent<BearC1Cannon>(), "cannonball", Get("Cannonball"));
            Build.Set(cannon.GetComponent<BearC1Cannon>(), "fireShoot", Get("effect_blow"));

            GameObject bat = Prefab("VC1_Bat", 0, typeof(VampireC1Bat), AS, SR);

            GameObject gunner = Prefab("BC2_Gunner", 0, typeof(BearC2Gunner), typeof(Animation), AS);
            Build.Clips(gunner, 1f, "bear_gunner_aim", "bear_gunner_shoot");
            gunner.GetComponent<AudioSource>().clip = Art.Clip("BC2_Gunner.shot");
            Build.At(gunner, "mainframe", SR);
            Build.At(gunner, "body", SR);
            Build.At(gunner, "body/gun_point/gun", SR);
            Build.At(gunner, "body/gun_point/gun/gun_belts", SR);
            Build.At(gunner, "body/gun_point/gun/muzzle");
            // the gun stands on the base tower, above the units it aims down at (AngleOutOfRange takes 0..60° below the horizon)
            gunner.transform.Find("body/gun_point").localPosition = new Vector3(0f, 6f, 0f);
            Build.Set(gunner.GetComponent<BearC2Gunner>(), "bullet", Get("Bullet"));

            GameObject flamer = Prefab("VC2_Flamer", 0, typeof(VampireC2Flamer), typeof(Animation), AS);
            Build.Clips(flamer, 1f, "vampire_flamer");
            Build.At(flamer, "flame", PC, PS);
            Build.At(flamer, "ground");
            Build.At(flamer, "mainframe", SR);
            Build.At(flamer, "body/barrel/muzzle");

            // The artillery is not added to Characters. The campaign 2 bear bases reach it through
            // their ARTY field.
            GameObject arty = Prefab("BC2_Artillery", 0, typeof(BearC2Artillery), AS, SR);
            foreach (string m in new[] { "muzzle_1", "muzzle_2", "muzzle_3" }) Build.At(arty, m);
            Build.Set(arty.GetComponent<BearC2Artillery>(), "shell", Get("Shell"));

            Characters.Add(cannon);
            Characters.Add(bat);
            Characters.Add(gunner);
            Characters.Add(flamer);
        }

        // ---------------------------------------------------------------- bases: base/C{1,2}/{Bear,Vampire}Base_{1_3,4_7,8_10}
        private static void Bases()
        {
            // Two campaigns × three level ranges × two sides make twelve bases. Example: c = 2 and
            // "4_7" give "base/C2/BearBase_4_7" at x −40, with the BC2_Gunner guard and artillery.
            // Its vampire twin sits at x 40 with VC2_Flamer and no artillery.
            foreach (int c in new[] { 1, 2 })
                foreach (string levels in new[] { "1_3", "4_7", "8_10" })
                {
                    BuildBase("base/C" + c + "/BearBase_" + levels, BEAR_BASE, -40f, c == 1 ? "BC1_Cannon" : "BC2_Gunner", c == 2);
                    BuildBase("base/C" + c + "/VampireBase_" + levels, VAMPIRE_BASE, 40f, c == 1 ? "VC1_Bat" : "VC2_Flamer", false);
                }
        }

        private static void BuildBase(string path, int layer, float x, string guard, bool artillery)
        {
            // The prefab's name is the last part of the path, for example "BearBase_4_7".
            GameObject go = Prefab(path.Substring(path.LastIndexOf('/') + 1), layer, typeof(Base), AS);
            go.transform.position = new Vector3(x, 0f, 0f);
            GameObject lifebar = Build.At(go, "lifebar", typeof(Canvas));
            Build.At(go, "lifebar/bar", IMG);
            Build.At(go, "base", SR);
            Build.At(go, "base/flag", SR);
            Build.At(go, "base/character");
            if (artillery) Build.At(go, "base/artillery");
            // the hit body: a polygon collider on a child of the Base, on the base layer
            GameObject body = Build.At(go, "collider", typeof(PolygonCollider2D));
            // The collider child is put on the same layer as the base itself.
            body.layer = layer;
            PolygonCollider2D poly = body.GetComponent<PolygonCollider2D>();
            // The hit shape is a 10 × 10 square that stands on the base's origin, from x −5 to 5
            // and y 0 to 10.
            poly.points = new[] { new Vector2(-5f, 0f), new Vector2(5f, 0f), new Vector2(5f, 10f), new Vector2(-5f, 10f) };

            Base b = go.GetComponent<Base>();
            // Whether the guard goes in BEAR or VAMPIRE depends only on the layer passed in.
            if (layer == BEAR_BASE) b.BEAR = Get(guard); else b.VAMPIRE = Get(guard);
            b.HEALTHPOINT = Get("health_point");
            if (artillery) b.ARTY = Get("BC2_Artillery");
            // The base is registered under its full path, not its short prefab name.
            UnityEngine.Resources.Register(path, go);
        }
    }
}
