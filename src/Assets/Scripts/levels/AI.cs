using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Vampire spawner. It earns mana over time, picks an affordable vampire allowed by the current
/// phase, waits its build time and spawns it once there is space.
/// </summary>
public class AI
{
    /// <summary>
    /// Static switch. While off, Update stops everything, including mana income.
    /// </summary>
    public static bool enable = true;

    //золото вампиров, тратится на улучшения
    public int gold;

    LevelManager level_manager;
    CampaignSettings settings;

    //мана вампиров, тратится на постройку и способности
    float mana;
    float mana_per_sec;

    //фазы уровня: длительность и разрешённые вампиры (битовая маска индексов)
    float[] phase_time;
    /// <summary>
    /// Bitmask per phase: bit i allows settings.VAMPIRES[i]. For example, 5 allows indices 0 and 2.
    /// </summary>
    int[] phase_vampire;
    int phase;
    float phase_timer;

    //ai_wait_player_build_unit_sec: at the start the AI waits for the player's first bear (BearSpawn ends the wait),
    //at most that long, and gets no mana meanwhile. The C2 keys ai_vampire_teleport_* have no caller that gives them
    //a meaning, so they stay unread.
    float wait_player_build_timer;

    //постройка вампира
    int build_index = -1;
    float build_timer;

    int plane_index = -1;
    int planes_limitation;

    System.Action<AI>[] upgrades;
    System.Func<byte[], byte[]>[] upgrade_states;
    List<int> candidates = new List<int>();

    const int STATE_SLOTS = 7;

    public AI(LevelManager level_manager)
    {
        this.level_manager = level_manager;
        settings = SettingsObject.GetCampaignSettings;

        switch (LevelManager.COMPANY)
        {
            case 1:
                //the Bat is left out: its Awake sets its step from the level, and it buys its own steps from its Update
                upgrades = new System.Action<AI>[] {
                    VampireC1Claws.Upgrade, VampireC1Lance.Upgrade, VampireC1Scythe.Upgrade,
                    VampireC1Crossbow.Upgrade, VampireC1Seductive.Upgrade, VampireC1Wolf.Upgrade,
                    VampireC1Badsoul.Upgrade, VampireC1Magician.Upgrade };
                // Nine entries against eight upgrades, so the Bat's state is saved too. This order
                // fixes the save layout.
                upgrade_states = new System.Func<byte[], byte[]>[] {
                    VampireC1Claws.UpgradeState, VampireC1Lance.UpgradeState, VampireC1Scythe.UpgradeState,
                    VampireC1Crossbow.UpgradeState, VampireC1Seductive.UpgradeState, VampireC1Wolf.UpgradeState,
                    VampireC1Badsoul.UpgradeState, VampireC1Magician.UpgradeState, VampireC1Bat.UpgradeState };
                break;
            case 2:
                upgrades = new System.Action<AI>[] {
                    VampireC2Syringes.Upgrade, VampireC2Assault.Upgrade, VampireC2Recruiter.Upgrade,
                    VampireC2Officer.Upgrade, VampireC2Tesla.Upgrade, VampireC2Plane.Upgrade,
                    VampireC2Sniper.Upgrade, VampireC2Flamer.Upgrade, BearC2Deserter.Upgrade };
                // Null entries still get an empty block in the save, which keeps later blocks
                // aligned.
                upgrade_states = new System.Func<byte[], byte[]>[] {
                    VampireC2Syringes.UpgradeState, null, VampireC2Recruiter.UpgradeState,
                    VampireC2Officer.UpgradeState, null, null,
                    null, null, null };
                break;
            default:
                upgrades = new System.Action<AI>[0];
                upgrade_states = new System.Func<byte[], byte[]>[0];
                break;
        }

        // Without settings no mana or phases load, and Update and GetInfo fall back to doing
        // nothing.
        if (settings == null) return;

        int level = LevelManager.LEVEL_RELATIVE;
        mana = settings.Get<float>("vampire_mana_start_value");
        mana_per_sec = settings.Get<float[]>("vamp_mana_increase_per_sec")[level];
        gold = settings.Get<int[]>("vampire_start_gold")[level];
        // Arrays are indexed by the relative level, while key names use level + 1. Level 0 reads
        // "ai_phase_level_1_time_sec".
        phase_time = settings.Get<float[]>("ai_phase_level_" + (level + 1) + "_time_sec");
        phase_vampire = settings.Get<int[]>("ai_phase_level_" + (level + 1) + "_vampire");
        wait_player_build_timer = settings.Get<float>("ai_wait_player_build_unit_sec");

        if (LevelManager.COMPANY == 2)
        {
            plane_index = VampireC2Plane.settings.index;
            planes_limitation = settings.Get<int[]>("vampire_level_planes_limitation")[level];
        }

        // Upgrades run once, after mana and gold have their level start values.
        foreach (System.Action<AI> upgrade in upgrades)
        {
            upgrade(this);
        }
    }

    public float Mana
    {
        get { return mana; }
        // Assigning adds the value to the current mana.
        set { mana += value; }
    }

    public void AddGold(int value)
    {
        gold += value;
    }

    public void BearSpawn(int index)
    {
        // Any bear spawn ends the initial wait, whatever its index.
        wait_player_build_timer = 0;
    }

    public void Update()
    {
        if (!enable || settings == null || phase_time == null || phase_vampire == null) return;

        // While waiting there is no mana income and no phase progress.
        if (wait_player_build_timer > 0)
        {
            wait_player_build_timer -= Time.deltaTime;
            return;
        }

        mana += mana_per_sec * Time.deltaTime;
        UpdatePhase();

        if (build_index < 0)
        {
            build_index = ChooseVampire();
            if (build_index >= 0)
            {
                // Mana is paid when the vampire is chosen, before its build ends.
                mana -= settings.VAMPIRES[build_index].mana_price;
                build_timer = BuildTime(build_index);
            }
            // Choosing and building happen in separate frames.
            return;
        }

        build_timer -= Time.deltaTime;
        if (build_timer > 0) return;
        // Held at 0, so a spawn blocked for lack of space is retried every frame.
        build_timer = 0;

        float position = 0;
        if (level_manager.checkSpawnSpaceVampire(ref position))
        {
            level_manager.SpawnVampire(LevelManager.GetName(build_index, CharacterController.SIDE.VAMPIRE), false);
            build_index = -1;
        }
    }

    void UpdatePhase()
    {
        phase_timer += Time.deltaTime;
        // The last phase is final. The loop can cross several phases in one frame. With times {10,
        // 20} and timer 12, phase becomes 1 with timer 2.
        while (phase < phase_time.Length - 1 && phase < phase_vampire.Length - 1 && phase_timer >= phase_time[phase])
        {
            phase_timer -= phase_time[phase];
            phase++;
        }
    }

    int ChooseVampire()
    {
        float position = 0;
        // Without spawn space nothing is chosen, so no mana is spent.
        if (!level_manager.checkSpawnSpaceVampire(ref position)) return -1;

        int allowed = phase_vampire[phase];
        candidates.Clear();
        // The mask is an int, so only the first 32 vampires can be allowed.
        for (int i = 0; i < settings.VAMPIRES.Length && i < 32; i++)
        {
            CharacterSettings vampire = settings.VAMPIRES[i];
            if (vampire == null || (allowed & (1 << i)) == 0) continue;
            if (mana < vampire.mana_price) continue;
            // Planes are capped per level by planes_limitation.
            if (i == plane_index && VampireC2Plane.characters.Count >= planes_limitation) continue;
            candidates.Add(i);
        }

        if (candidates.Count == 0) return -1;
        // Uniform random choice among allowed, affordable vampires.
        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    float BuildTime(int index)
    {
        switch (LevelManager.COMPANY)
        {
            case 1:
                // Indices not listed fall back to the settings build_time.
                switch (index)
                {
                    case 0: return VampireC1Claws.build_time_value;
                    case 1: return VampireC1Lance.build_time_value;
                    case 3: return VampireC1Crossbow.build_time_value;
                    case 4: return VampireC1Seductive.build_time_value;
                }
                break;
            case 2:
                switch (index)
                {
                    case 0: return VampireC2Syringes.build_time_value;
                    case 1: return VampireC2Assault.build_time_value;
                    case 2: return VampireC2Recruiter.build_time_value;
                    case 3: return VampireC2Officer.build_time_value;
                    case 4: return VampireC2Tesla.build_time_value;
                    case 5: return VampireC2Plane.build_time_value;
                    case 6: return VampireC2Sniper.build_time_value;
                }
                break;
        }
        return settings.VAMPIRES[index].build_time;
    }

    public byte[] State(byte[] data)
    {
        if (data == null)
        {
            // Save layout: seven 4-byte slots, then one size-prefixed block per upgrade_states
            // entry, in order.
            Tools.set(ref data, 0, mana);
            Tools.set(ref data, 1, gold);
            Tools.set(ref data, 2, phase);
            Tools.set(ref data, 3, phase_timer);
            Tools.set(ref data, 4, wait_player_build_timer);
            Tools.set(ref data, 5, build_index);
            Tools.set(ref data, 6, build_timer);
            foreach (System.Func<byte[], byte[]> upgrade_state in upgrade_states)
            {
                byte[] upgrade = upgrade_state != null ? upgrade_state(null) : null;
                // Null or missing states become empty blocks so positions stay aligned.
                if (upgrade == null) upgrade = new byte[0];
                Tools.SizeInfoAppend(ref upgrade);
                data = Tools.Combine(data, upgrade);
            }
            return data;
        }

        mana = Tools.getF(data, 0);
        gold = Tools.getI(data, 1);
        phase = Tools.getI(data, 2);
        phase_timer = Tools.getF(data, 3);
        wait_player_build_timer = Tools.getF(data, 4);
        build_index = Tools.getI(data, 5);
        build_timer = Tools.getF(data, 6);
        if (phase_time != null && phase_vampire != null)
        {
            // A restored phase is clamped to the range both phase arrays cover.
            phase = Mathf.Clamp(phase, 0, Mathf.Min(phase_time.Length, phase_vampire.Length) - 1);
        }

        // Upgrade blocks start after 7 × 4 = 28 bytes.
        int offset = STATE_SLOTS * 4;
        foreach (System.Func<byte[], byte[]> upgrade_state in upgrade_states)
        {
            if (offset + 2 > data.Length) break;
            // The 2-byte size counts its own prefix, so sizes below 2 are invalid.
            int size = System.BitConverter.ToUInt16(data, offset);
            // Short or malformed data stops reading, and the remaining upgrades keep their current
            // state.
            if (size < 2 || offset + size > data.Length) break;
            byte[] upgrade = new byte[size];
            System.Array.Copy(data, offset, upgrade, 0, size);
            Tools.SizeInfoExtract(ref upgrade);
            offset += size;
            // Empty blocks are skipped and their upgrade is left as is.
            if (upgrade_state != null && upgrade.Length > 0)
            {
                upgrade_state(upgrade);
            }
        }
        // Restoring returns null; only the saving call returns data.
        return null;
    }

    public string GetInfo()
    {
        if (settings == null || phase_time == null || phase_vampire == null)
        {
            return "AI: no campaign settings";
        }

        string info = "AI " + (enable ? "ON" : "OFF") + "\n";
        info += "mana: " + (int)mana + " (+" + mana_per_sec + "/s)\n";
        info += "gold: " + gold + "\n";
        if (wait_player_build_timer > 0)
        {
            info += "wait player: " + wait_player_build_timer.ToString("0.0") + "s\n";
        }
        // Phase is shown 1-based.
        info += "phase: " + (phase + 1) + "/" + phase_time.Length + " timer: " + phase_timer.ToString("0.0") + "/" + phase_time[phase] + "s\n";
        info += "allowed:";
        for (int i = 0; i < settings.VAMPIRES.Length && i < 32; i++)
        {
            if (settings.VAMPIRES[i] != null && (phase_vampire[phase] & (1 << i)) != 0)
            {
                info += " " + settings.VAMPIRES[i].name + "(" + settings.VAMPIRES[i].mana_price + ")";
            }
        }
        info += "\n";
        if (build_index >= 0)
        {
            info += "build: " + settings.VAMPIRES[build_index].name + " " + build_timer.ToString("0.0") + "s\n";
        }
        if (plane_index >= 0)
        {
            info += "planes: " + VampireC2Plane.characters.Count + "/" + planes_limitation + "\n";
        }
        return info;
    }
}
