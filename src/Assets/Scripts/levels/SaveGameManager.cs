using UnityEngine;
using System;
using System.Collections.Generic;

public class SaveGameManager
{
    const int NO_SAVE = -1;

    [Serializable]
    public class UnitData
    {
        public Assets.CharacterControllerData setup;
        public string state_anim;
        public string state_setup;
    }

    [Serializable]
    public class ItemData
    {
        public string name;
        public string state;
    }

    [Serializable]
    public class GameData
    {
        public int level;
        public float mana;
        public int gold;
        public float base_bear_hp;
        public float base_vampire_hp;
        public string ai;
        public string game_ui;
        public string abilities;
        public string artillery;
        public UnitData[] units;
        public ItemData[] items;
    }

    LevelManager level_manager;
    GameUIController game_ui;

    public SaveGameManager(LevelManager level_manager, GameUIController game_ui)
    {
        this.level_manager = level_manager;
        this.game_ui = game_ui;
    }

    static string FileName(int company)
    {
        // There is one file per campaign block: company 2 gives "save_campaign_2.json". Saving any
        // level of a block overwrites that block's save.
        return "save_campaign_" + company + ".json";
    }

    /// <summary>
    /// Binary state is kept in the JSON as Base64 text, and null stays null.
    /// </summary>
    static string ToText(byte[] data)
    {
        if (data == null) return null;
        return Convert.ToBase64String(data);
    }

    static byte[] ToBytes(string text)
    {
        // Null and empty text both read back as null, so a missing blob and an empty one are
        // treated alike.
        if (string.IsNullOrEmpty(text)) return null;
        return Convert.FromBase64String(text);
    }

    static GameData Read(int company)
    {
        string json = Tools.loadFile(FileName(company));
        // A missing, empty or unparsable file counts as no save, and only the last case is logged.
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            return JsonUtility.FromJson<GameData>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("SaveGameManager: broken save[" + FileName(company) + "] " + e.Message);
            return null;
        }
    }

    public static int ExistsFileSave(int company)
    {
        GameData data = Read(company);
        // Gives the level stored in the save, or NO_SAVE (-1), which no level in 1..30 can equal.
        if (data == null) return NO_SAVE;
        return data.level;
    }

    public static void DELETE(int company)
    {
        Tools.deleteFile(FileName(company));
    }

    public void SAVE(int company)
    {
        GameData data = new GameData();
        data.level = LevelManager.LEVEL;
        data.mana = level_manager.Mana;
        data.gold = level_manager.Gold;
        data.base_bear_hp = level_manager.BASE_BEAR.HP;
        data.base_vampire_hp = level_manager.BASE_VAMPIRE.HP;
        data.ai = ToText(level_manager.artificial_intelligence.State(null));
        data.game_ui = ToText(game_ui.State(null));
        data.abilities = ToText(game_ui.ability_manager.State(null));
        BearC2Artillery artillery = level_manager.BASE_BEAR.GetBearArtillery;
        if (artillery != null)
        {
            data.artillery = ToText(artillery.SetupState);
        }

        List<UnitData> units = new List<UnitData>();
        // Bears come before vampires in the saved list, and LOAD recreates them in that order.
        List<CharacterController> characters = new List<CharacterController>(LevelManager.list_bears);
        characters.AddRange(LevelManager.list_vampires);
        foreach (CharacterController character_controller in characters)
        {
            if (character_controller == null) continue;
            Assets.CharacterControllerData setup = character_controller.Setup;
            if (setup == null) continue;
            UnitData unit = new UnitData();
            // The blobs are moved into text fields and cleared on the setup object before it is
            // stored, so they appear only once in the JSON, as Base64.
            unit.state_anim = ToText(setup.state_anim);
            unit.state_setup = ToText(setup.state_setup);
            setup.state_anim = null;
            setup.state_setup = null;
            unit.setup = setup;
            units.Add(unit);
        }
        data.units = units.ToArray();

        List<ItemData> items = new List<ItemData>();
        foreach (Item item_controller in Item.all_items)
        {
            if (item_controller == null) continue;
            // Instantiated objects carry a "(Clone)" suffix, and stripping it gives the prefab
            // key: "Coin(Clone)" becomes "Coin". Items with no matching prefab or no state are not
            // saved.
            string name = item_controller.gameObject.name.Replace("(Clone)", "").Trim();
            if (!level_manager.prefabs_dict_item.ContainsKey(name)) continue;
            byte[] state = item_controller.SetupState;
            if (state == null) continue;
            ItemData item = new ItemData();
            item.name = name;
            item.state = ToText(state);
            items.Add(item);
        }
        data.items = items.ToArray();

        Tools.saveFile(FileName(company), JsonUtility.ToJson(data));
    }

    public bool LOAD(int company, int level)
    {
        GameData data = Read(company);
        // A save for another level is ignored and nothing is changed; the caller then starts
        // fresh.
        if (data == null || data.level != level) return false;

        if (!string.IsNullOrEmpty(data.ai))
        {
            level_manager.artificial_intelligence.State(ToBytes(data.ai));
        }

        if (data.units != null)
        {
            foreach (UnitData unit in data.units)
            {
                if (unit == null || unit.setup == null) continue;
                GameObject prefab;
                if (!level_manager.prefabs_dict_char.TryGetValue(unit.setup.name, out prefab) || prefab == null) continue;
                GameObject obj = UnityEngine.Object.Instantiate(prefab, new Vector3(unit.setup.x, unit.setup.y, 0), Quaternion.identity);
                obj.SetActive(true);
                // The Base64 blobs are put back on the setup before it is handed to the new
                // character.
                unit.setup.state_anim = ToBytes(unit.state_anim);
                unit.setup.state_setup = ToBytes(unit.state_setup);
                obj.GetComponent<CharacterController>().Setup = unit.setup;
            }
        }

        if (data.items != null)
        {
            foreach (ItemData item in data.items)
            {
                if (item == null || item.name == null) continue;
                GameObject prefab;
                if (!level_manager.prefabs_dict_item.TryGetValue(item.name, out prefab) || prefab == null) continue;
                GameObject obj = UnityEngine.Object.Instantiate(prefab);
                obj.SetActive(true);
                obj.GetComponent<Item>().SetupState = ToBytes(item.state);
            }
        }

        if (!string.IsNullOrEmpty(data.game_ui))
        {
            game_ui.State(ToBytes(data.game_ui));
        }
        if (!string.IsNullOrEmpty(data.abilities))
        {
            game_ui.ability_manager.State(ToBytes(data.abilities));
        }
        BearC2Artillery artillery = level_manager.BASE_BEAR.GetBearArtillery;
        if (artillery != null && !string.IsNullOrEmpty(data.artillery))
        {
            artillery.SetupState = ToBytes(data.artillery);
        }

        // HP, mana and gold are written last, after every unit and item has been recreated.
        level_manager.BASE_BEAR.setHP = data.base_bear_hp;
        level_manager.BASE_VAMPIRE.setHP = data.base_vampire_hp;
        level_manager.Mana = data.mana;
        level_manager.Gold = data.gold;
        return true;
    }
}
