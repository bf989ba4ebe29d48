using System;
using UnityEngine;

[System.Serializable]
public class KeyValueData {
	/// <summary>
	/// Lookup name for this entry; AddKeys does not check whether a name is already present, so one
	/// name can appear in several entries.
	/// </summary>
	public string KEY;
	/// <summary>
	/// Comes from a params argument, so calling with no values gives an empty array rather than
	/// null.
	/// </summary>
	public string[] VALUE;

	public KeyValueData(string key, params string[] values) {
		KEY = key;
		VALUE = values;
	}
}

[System.Serializable]
public class CampaignSettings {

	public string name;
	public KeyValueData[] values; //прочие настройки уровней
	public CharacterSettings[] BEARS; 
	public CharacterSettings[] VAMPIRES;

	/// <summary>
	/// Both arrays are sized up front and their slots stay null until AddCharacter fills them by
	/// index; values stays null until the first AddKeys call.
	/// </summary>
	public CampaignSettings(string name, int bears_length, int vampires_length) {
		this.name = name;
		BEARS = new CharacterSettings[bears_length];
		VAMPIRES = new CharacterSettings[vampires_length];
	}

	public void AddKeys(string name, params string[] data) {
		
		if (values == null) {
			values = new KeyValueData[] { new KeyValueData(name, data) };
			return;
		}

		// The array grows by exactly one per call, copying every existing entry, so insertion
		// order is kept and a new entry always goes last.
		KeyValueData[] new_values = new KeyValueData[values.Length + 1];

		for(int i = 0; i < values.Length; i++)
			new_values[i] = values[i];

		new_values[new_values.Length-1] = new KeyValueData(name, data);
		values = new_values;
	}

	public void AddCharacter(CharacterSettings character) {
		try {
			// Position 0 of properties, which Prop fills from its bear flag, picks BEARS;
			// otherwise VAMPIRES. A second character with the same index overwrites the first.
			if (Tools.getB(character.properties, 0))
				BEARS[character.index] = character;
			else
				VAMPIRES[character.index] = character;
		}
		catch (IndexOutOfRangeException) {
			// An index outside the target array is only logged, so that character is dropped and
			// loading goes on.
			Debug.LogError("IndexOutOfRangeException AddCharacter(" + character.index + ")[" + character.name + "] BEARS[" + BEARS.Length + "] VAMPIRES[" + VAMPIRES.Length + "]");
		}
	}

	public T Get<T>(string field_name) {
		// values can still be null here if AddKeys was never called for this campaign.
		return CampaignSettingsController.Get<T>(field_name, values);
	}
}

[System.Serializable]
public class CharacterSettings {

	public string name;

	public int index;
	public int[] damage;
	public float movement_speed;
	public float attack_radius;
	public int mana_price;
	public float heal_point;

	public float build_time;
	public int min_build_level;
	public int min_upgrade_level;

	public int properties;

	public KeyValueData[] values; //прочие настройки юнита

	public AbilitySettings[] abilitys;

	public CharacterSettings(
		string name, 
		int i,
		float ms, 
		float ar, 
		int mp, 
		float hp, 
		float bt, 
		int mbl, 
		int mul,
		int properties,
		int[] damage
		) 
	{
		this.name = name;
		index = i;
		movement_speed = ms;
		this.damage = damage;
		attack_radius = ar;
		mana_price = mp;
		heal_point = hp;

		build_time = bt;
		min_build_level = mbl;
		min_upgrade_level = mul;

		this.properties = properties;
	}

	/// <summary>
	/// Packs the three flags into positions 0, 1 and 2 of one int, in parameter order, for the
	/// properties field.
	/// </summary>
	public static int Prop(bool bear, bool aircraft, bool far_attack) {
		int property = 0;

		Tools.set(ref property, 0, bear);
		Tools.set(ref property, 1, aircraft);
		Tools.set(ref property, 2 , far_attack);

		return property;
	}

	public void AddAbility(AbilitySettings ability) {
		
		if (abilitys == null) {
			abilitys = new AbilitySettings[] { ability };
			return;
		}

		// Same grow-by-one copy as AddKeys: earlier abilities keep their order and the new one is
		// placed last.
		AbilitySettings[] new_abilitys = new AbilitySettings[abilitys.Length + 1];

		for(int i = 0; i < abilitys.Length; i++)
			new_abilitys[i] = abilitys[i];

		new_abilitys[new_abilitys.Length-1] = ability;
		abilitys = new_abilitys;
	}

	public void AddKeys(string name, params string[] data) {
		
		if (values == null) {
			values = new KeyValueData[] { new KeyValueData(name, data) };
			return;
		}

		KeyValueData[] new_values = new KeyValueData[values.Length + 1];

		for(int i = 0; i < values.Length; i++)
			new_values[i] = values[i];

		new_values[new_values.Length-1] = new KeyValueData(name, data);
		values = new_values;
	}

	public T Get<T>(string field_name) {
		return CampaignSettingsController.Get<T>(field_name, values);
	}
}

[System.Serializable]
public class AbilitySettings {
	public string name;
	public float cooldown;
	public float duration;
	public int price;

	public int level;

	public AbilitySettings(string name, float cooldown, float duration, int price, int level) {
		this.name = name;
		this.cooldown = cooldown;
		this.duration = duration;
		this.price = price;
		this.level = level;
	}
}
