/*
 * Supplies the user-interface text as two static tables, english and chinese, and hands out
 * entries by string key. Setup fills each table field by field, but only while that table is still
 * null. getText then picks a table from the device system language on each call and maps the key
 * to one field through a switch. Any name the switch does not list comes back unchanged. Setup
 * must run before a listed key is asked for: until then both tables are null, and reading a field
 * of a null table throws NullReferenceException. The public instance fields are what JsonUtility
 * serializes. LOAD, SAVE and DELETE move a table to and from a file through Tools.
 */
using System;
using UnityEngine;

/**
 * Class provides all text used in UI.
 */
[Serializable]
public class UiLanguage
{
	/// <summary>
	/// English table and the fallback for every system language that is not one of the three
	/// Chinese values. It stays null until Setup creates it. Setup assigns it only when it is null,
	/// so a later Setup call never replaces a table that is already built.
	/// </summary>
	public static UiLanguage english;
	/// <summary>
	/// Chinese table, chosen by getText when the system language is Chinese, ChineseSimplified or
	/// ChineseTraditional. It is created and filled by Setup under the same null check as english.
	/// Because it is static it is not part of what JsonUtility writes for an instance.
	/// </summary>
	public static UiLanguage chinese;
	/// <summary>
	/// Each public String field holds one text in the language of the instance that owns it. A
	/// field that Setup or a loaded JSON file never sets stays null. getText then returns null for
	/// its key, not the key, since the fallback to the key only applies to names the switch does
	/// not list.
	/// </summary>
	public String play;
	public String back;
	public String upgrade;
	public String training;
	/// <summary>
	/// Reached through the key "continue", not through a key spelled like this field.
	/// </summary>
	public String countinue_game;
	public String exit;
	public String yes;
	public String no;
	public String ok;
	public String save;
	public String about;
	public String credits;
	/// <summary>
	/// Reached through the key "lor". Setup gives it the title of the about-the-game screen.
	/// </summary>
	public String lor;
	public String price;
	public String share;
	/// <summary>
	/// Reached through the key "usercancelled". English and Chinese both set it next to the other
	/// payment strings.
	/// </summary>
	public String iap_usercancelled;
	
	/// <summary>
	/// Reached through the key "upgrade life". The field name and the key are spelled differently,
	/// so a search for one does not find the other.
	/// </summary>
	public String upgerde_life;
	public String upgrade_build_time;
	public String upgrade_damage;
	
	/// <summary>
	/// These upgrade labels are looked up with space-separated keys such as "upgrade magus treats"
	/// or "upgrade chinese bomb", not with their field names. A caller must use the exact case
	/// label in getText.
	/// </summary>
	public String upgrade_bear_c1_magus_treats;
	public String upgrade_bear_c1_magus_sunrise;
	public String upgrade_bear_c1_fly_barrel;
	/// <summary>
	/// Reached through the key "upgrade gun gralic", whose spelling differs from this field name. A
	/// caller passing "upgrade gun garlic" falls into the default case and gets that key string
	/// back instead of the label.
	/// </summary>
	public String upgrade_bear_c1_gun_rabbit_garlic;
	public String upgrade_bear_c1_gun_rabbit_bomb;
	public String upgrade_bear_c1_gun_rabbit_holy;
	public String upgrade_bear_c1_chinese_stone;
	public String upgrade_bear_c1_chinese_garlic;
	public String upgrade_bear_c1_chinese_bomb;
	public String upgrade_bear_c1_mace_personal_damage;
	public String upgrade_bear_c1_mace_bears_damage;
	
	/// <summary>
	/// Description fields are looked up without the "description_" prefix. For example,
	/// "bear_c1_box" returns description_bear_c1_box.
	/// </summary>
	public String description_bear_c1_box;
	public String description_bear_c1_mace;
	public String description_bear_c1_archer;
	public String description_bear_c1_chinese;
	public String description_bear_c1_fly;
	public String description_bear_c1_gun;
	public String description_bear_c1_magus;
	public String description_bear_c1_shield;
	
	/// <summary>
	/// Most keys for this group equal the field names exactly. The engineer treatment entries and
	/// the captain description use different spellings, noted where they occur.
	/// </summary>
	public String upgrade_bear_c2_box_wave_damage;
	public String upgrade_bear_c2_box_push_num;
	
	public String upgrade_bear_c2_captain_artillery_damage;
	public String upgrade_bear_c2_captain_bunny_targets;
	
	public String upgrade_bear_c2_engineer_sunrise_damage;
	public String upgrade_bear_c2_engineer_sunrise_range;
	/// <summary>
	/// The three engineer treatment fields are reached through keys that say "treats" instead of
	/// "treatment". For example, "upgrade_bear_c2_engineer_treats_power" returns this field.
	/// </summary>
	public String upgrade_bear_c2_engineer_treatment_power;
	public String upgrade_bear_c2_engineer_treatment_duration;
	public String upgrade_bear_c2_engineer_treatment_range;
	
	public String upgrade_bear_c2_base_deserter_detection;
	
	public String upgrade_bear_c2_gunner_range_detection;
	
	public String upgrade_bear_c2_pitcher_damage_shuriken;
	public String upgrade_bear_c2_pitcher_damage_granade;
	public String upgrade_bear_c2_pitcher_damage_molotow;
	
	public String upgrade_bear_c2_plane_nuclear_bomb;

	public String description_bear_c2_box;
	public String description_bear_c2_pitcher;
	/// <summary>
	/// Reached through the key "bear_c2_captain", which is spelled differently from this field
	/// name.
	/// </summary>
	public String description_bear_c2_captein;
	public String description_bear_c2_sniper;
	public String description_bear_c2_shield;
	public String description_bear_c2_engineer;
	public String description_bear_c2_plane;
	public String description_bear_c2_katiusha;
	public String description_bear_c2_gunner;
	public String description_bear_c2_base;
	
	
	/// <summary>
	/// These three are looked up with space-separated keys: "game saved", "game over" and "game
	/// won".
	/// </summary>
	public String game_saved;
	public String game_over;
	public String game_won;
	
	
	
	/// <summary>
	/// Reached through the key "msg iap error". Setup pairs it with iap_usercancelled in both
	/// languages.
	/// </summary>
	public String msg_iap_error;
	
	/// <summary>
	/// Twenty briefing fields, l1 to l20, each looked up with a key identical to its field name,
	/// such as "briefing_l7".
	/// </summary>
	public String briefing_l1;
	public String briefing_l2;
	public String briefing_l3;
	public String briefing_l4;
	public String briefing_l5;
	public String briefing_l6;
	public String briefing_l7;
	public String briefing_l8;
	public String briefing_l9;
	public String briefing_l10;
	public String briefing_l11;
	public String briefing_l12;
	public String briefing_l13;
	public String briefing_l14;
	public String briefing_l15;
	public String briefing_l16;
	public String briefing_l17;
	public String briefing_l18;	
	public String briefing_l19;		
	public String briefing_l20;		
	
	
	/// <summary>
	/// Campaign texts are reached through keys like "campaign_1_about", which return
	/// about_campaign_1_description. The key and the field name share only the number.
	/// </summary>
	public String about_campaign_1_description;	
	public String about_campaign_2_description;	
	public String about_campaign_3_description;	
	/// <summary>
	/// Reached through the key "campaign_please_visit".
	/// </summary>
	public String about_please_visit;	
	
	/// <summary>
	/// Every ftu_ field in this block is looked up with a key identical to its own name.
	/// </summary>
	public String ftu_game_select_bears;
	
	public String ftu_game_bear_mace;
	public String ftu_game_bear_archer;
	public String ftu_game_bear_chinese;
	public String ftu_game_bear_gun;
	public String ftu_game_bear_magus;
	public String ftu_game_bear_fly;
	
	public String ftu_game_build_bear;
	
	public String ftu_game_ability_panel;
	public String ftu_game_ability_bear_mace;
	public String ftu_game_ability_bear_chinese;
	public String ftu_game_ability_bear_gun;
	public String ftu_game_ability_bear_magus;
	public String ftu_game_ability;
	
	public String ftu_game_strategy_button;
	public String ftu_game_save_game;
	public String ftu_game_pause;
	
	public String ftu_game_bear_fly_barrel;
	
	public String ftu_menu_upgrade_button;
	public String ftu_menu_upgrade_characters;
	public String ftu_menu_upgrade_gold;
	public String ftu_menu_upgrade_buy_sell;
	public String ftu_menu_upgrade_price;
	
	public String ftu_first_level;
	public String ftu_skip;
	public String ftu_replay;
	
	public String ftu_gold;
	public String ftu_mana;
	public String ftu_counter;
	public String ftu_speed;
	
	public String ftu_completed;
    /**
     * Returns corresponding text strings for the selected system language.
     * <br> Currently we support:
     * <br> English - default language
     * <br> Chinese
     * @param name - text to be returned
     * @return text
     */
	public static string getText(string name)
	{
		// Chooses the table anew on every call from Application.systemLanguage, so a change of
		// system language takes effect on the next call without another Setup. Any language other
		// than the three Chinese values keeps english; for example, SystemLanguage.Russian returns
		// English text.
		UiLanguage lang = UiLanguage.english;
		// All three Chinese variants map to the one chinese table. Simplified and Traditional get
		// the same strings.
		if(Application.systemLanguage==SystemLanguage.Chinese 
		   || Application.systemLanguage==SystemLanguage.ChineseSimplified
		   || Application.systemLanguage==SystemLanguage.ChineseTraditional)
		{
			lang = UiLanguage.chinese;
		}
		
		// Matching is exact and case-sensitive. "Play" does not match "play", so it reaches the
		// default case and comes back as "Play". A null name matches no case label and also goes
		// to default, returning null. C# rejects two identical case labels at compile time, so
		// each key can point to one field only.
		switch(name)
		{
		// Worked example: with the system language set to ChineseSimplified, getText("play") sets
		// lang to chinese and returns chinese.play. With English, German or any other non-Chinese
		// language it returns english.play.
		case "play":return lang.play;
		case "back":return lang.back;
		case "exit":return lang.exit;
		case "yes":return lang.yes;
		case "no":return lang.no;
		case "ok":return lang.ok;
		// The key "continue" selects the field countinue_game.
		case "continue":return lang.countinue_game;
		case "upgrade":return lang.upgrade;
		case "training":return lang.training;
		case "save":return lang.save;
		case "about":return lang.about;
		case "credits":return lang.credits;
		case "lor":return lang.lor;
		case "game over":return lang.game_over;
		case "game won":return lang.game_won;
		case "msg iap error":return lang.msg_iap_error;
		case "game saved":return lang.game_saved;
		// The key "usercancelled" maps to iap_usercancelled.
		case "usercancelled": return lang.iap_usercancelled;
		// description	
		case "bear_c1_box":return lang.description_bear_c1_box;
		// Description keys carry only the bear_c1_ or bear_c2_ part of the field name.
		case "bear_c1_mace":return lang.description_bear_c1_mace;
		case "bear_c1_archer":return lang.description_bear_c1_archer;
		case "bear_c1_chinese":return lang.description_bear_c1_chinese;
		case "bear_c1_fly":return lang.description_bear_c1_fly;
		case "bear_c1_gun":return lang.description_bear_c1_gun;
		case "bear_c1_magus":return lang.description_bear_c1_magus;
		case "bear_c1_shield":return lang.description_bear_c1_shield;

		case "bear_c2_box":return lang.description_bear_c2_box;
		case "bear_c2_pitcher":return lang.description_bear_c2_pitcher;
		// The key "bear_c2_captain" maps to description_bear_c2_captein.
		case "bear_c2_captain":return lang.description_bear_c2_captein;
		case "bear_c2_sniper":return lang.description_bear_c2_sniper;
		case "bear_c2_shield":return lang.description_bear_c2_shield;
		case "bear_c2_engineer":return lang.description_bear_c2_engineer;
		case "bear_c2_plane":return lang.description_bear_c2_plane;
		case "bear_c2_katiusha":return lang.description_bear_c2_katiusha;
		case "bear_c2_gunner":return lang.description_bear_c2_gunner;		
		case "bear_c2_base":return lang.description_bear_c2_base;		
		
		case "upgrade_bear_c2_box_wave_damage": return lang.upgrade_bear_c2_box_wave_damage;
		case "upgrade_bear_c2_box_push_num": return lang.upgrade_bear_c2_box_push_num;
		
		case "upgrade_bear_c2_captain_artillery_damage": return lang.upgrade_bear_c2_captain_artillery_damage;
		case "upgrade_bear_c2_captain_bunny_targets": return lang.upgrade_bear_c2_captain_bunny_targets;
		
		case "upgrade_bear_c2_engineer_sunrise_damage": return lang.upgrade_bear_c2_engineer_sunrise_damage;
		case "upgrade_bear_c2_engineer_sunrise_range": return lang.upgrade_bear_c2_engineer_sunrise_range;
		// These three keys use "treats" while the fields they return use "treatment".
		case "upgrade_bear_c2_engineer_treats_power": return lang.upgrade_bear_c2_engineer_treatment_power;
		case "upgrade_bear_c2_engineer_treats_duration": return lang.upgrade_bear_c2_engineer_treatment_duration;
		case "upgrade_bear_c2_engineer_treats_range": return lang.upgrade_bear_c2_engineer_treatment_range;
		
		case "upgrade_bear_c2_base_deserter_detection": return lang.upgrade_bear_c2_base_deserter_detection;
		
		case "upgrade_bear_c2_gunner_range_detection": return lang.upgrade_bear_c2_gunner_range_detection;
												
		case "upgrade_bear_c2_pitcher_damage_shuriken": return lang.upgrade_bear_c2_pitcher_damage_shuriken;
		case "upgrade_bear_c2_pitcher_damage_granade": return lang.upgrade_bear_c2_pitcher_damage_granade;
		case "upgrade_bear_c2_pitcher_damage_molotow": return lang.upgrade_bear_c2_pitcher_damage_molotow;
		
		case "upgrade_bear_c2_plane_nuclear_bomb": return lang.upgrade_bear_c2_plane_nuclear_bomb;
		
		// The key "price" returns the price label. It sits among the upgrade keys here but is
		// listed with the basic labels in Setup.
		case "price":return lang.price;
		
		// upgrade
		case "upgrade life":return lang.upgerde_life;
		// Keys for the upgrade labels use spaces between words, unlike the underscore keys of the
		// bear_c2 upgrades above.
		case "upgrade build time":return lang.upgrade_build_time;
		case "upgrade damage":return lang.upgrade_damage;
		
		case "upgrade magus treats":return lang.upgrade_bear_c1_magus_treats;
		case "upgrade magus sunrise":return lang.upgrade_bear_c1_magus_sunrise;
		case "upgrade fly barrel":	return lang.upgrade_bear_c1_fly_barrel;
		// The key "upgrade gun gralic" returns the garlic label of the gun rabbit.
		case "upgrade gun gralic":return lang.upgrade_bear_c1_gun_rabbit_garlic;
		case "upgrade gun bomb":return lang.upgrade_bear_c1_gun_rabbit_bomb;
		case "upgrade gun holy":return lang.upgrade_bear_c1_gun_rabbit_holy;
		case "upgrade chinese stone":return lang.upgrade_bear_c1_chinese_stone;
		case "upgrade chinese garlic":return lang.upgrade_bear_c1_chinese_garlic;
			case "upgrade chinese bomb":return lang.upgrade_bear_c1_chinese_bomb;
		case "upgrade mace personal damage":return lang.upgrade_bear_c1_mace_personal_damage;
		case "upgrade mace bears damage":return lang.upgrade_bear_c1_mace_bears_damage;
		
		// loreweo from bear story
		case "briefing_l1":return lang.briefing_l1;
		// Briefing keys run from briefing_l1 to briefing_l20, and each returns the field of the
		// same name.
		case "briefing_l2":return lang.briefing_l2;
		case "briefing_l3":return lang.briefing_l3;
		case "briefing_l4":return lang.briefing_l4;
		case "briefing_l5":return lang.briefing_l5;
		case "briefing_l6":return lang.briefing_l6;
		case "briefing_l7":return lang.briefing_l7;
		case "briefing_l8":return lang.briefing_l8;
		case "briefing_l9":return lang.briefing_l9;
		case "briefing_l10":return lang.briefing_l10;
		case "briefing_l11":return lang.briefing_l11;
		case "briefing_l12":return lang.briefing_l12;
		case "briefing_l13":return lang.briefing_l13;
		case "briefing_l14":return lang.briefing_l14;
		case "briefing_l15":return lang.briefing_l15;
		case "briefing_l16":return lang.briefing_l16;
		case "briefing_l17":return lang.briefing_l17;
		case "briefing_l18":return lang.briefing_l18;
		case "briefing_l19":return lang.briefing_l19;
		case "briefing_l20":return lang.briefing_l20;
		// The key "share" is placed among the briefing keys but returns the share button label.
		case "share":return lang.share;
		

		// The key "campaign_N_about" maps to about_campaign_N_description for N from 1 to 3.
		case "campaign_1_about":return lang.about_campaign_1_description;
		case "campaign_2_about":return lang.about_campaign_2_description;
		case "campaign_3_about":return lang.about_campaign_3_description;
		
		case "campaign_please_visit": return lang.about_please_visit;

		// From here on the ftu_ keys match their field names one to one. That includes "ftu_skip",
		// "ftu_replay" and "ftu_completed" at the end.
		case "ftu_game_select_bears": return lang.ftu_game_select_bears;
		
		case "ftu_game_bear_mace": return lang.ftu_game_bear_mace;
		case "ftu_game_bear_archer": return lang.ftu_game_bear_archer;
		case "ftu_game_bear_chinese": return lang.ftu_game_bear_chinese;			
		case "ftu_game_bear_gun": return lang.ftu_game_bear_gun;
		case "ftu_game_bear_magus": return lang.ftu_game_bear_magus;
		case "ftu_game_bear_fly": return lang.ftu_game_bear_fly;				
	
		case "ftu_game_build_bear": return lang.ftu_game_build_bear;
		
		case "ftu_game_ability_panel": return lang.ftu_game_ability_panel;
		case "ftu_game_ability_bear_mace": return lang.ftu_game_ability_bear_mace;
		case "ftu_game_ability_bear_chinese": return lang.ftu_game_ability_bear_chinese;
		case "ftu_game_ability_bear_gun": return lang.ftu_game_ability_bear_gun;
		case "ftu_game_ability_bear_magus": return lang.ftu_game_ability_bear_magus;
		case "ftu_game_ability": return lang.ftu_game_ability;
		
		case "ftu_game_strategy_button": return lang.ftu_game_strategy_button;
		case "ftu_game_save_game": return lang.ftu_game_save_game;
		
		case "ftu_game_bear_fly_barrel": return lang.ftu_game_bear_fly_barrel;		
		
		case "ftu_game_pause": return lang.ftu_game_pause;
		
		case "ftu_menu_upgrade_button": return lang.ftu_menu_upgrade_button;
		case "ftu_menu_upgrade_characters": return lang.ftu_menu_upgrade_characters;
		case "ftu_menu_upgrade_gold": return lang.ftu_menu_upgrade_gold;	
		case "ftu_menu_upgrade_buy_sell": return lang.ftu_menu_upgrade_buy_sell;
		case "ftu_menu_upgrade_price": return lang.ftu_menu_upgrade_price;
		
		case "ftu_first_level": return lang.ftu_first_level;
		
		case "ftu_gold": return lang.ftu_gold;
		case "ftu_mana": return lang.ftu_mana;
		case "ftu_counter": return lang.ftu_counter;
		
		case "ftu_speed": return lang.ftu_speed;
		
		case "ftu_skip": return lang.ftu_skip;
		case "ftu_replay":	return lang.ftu_replay;
		case "ftu_completed":	return lang.ftu_completed;
		
						
		// Any unlisted name is returned as given. This case does not read lang, so it works even
		// before Setup has built the tables. It also means a misspelled key shows up on screen as
		// the key text itself rather than failing.
		default: return name;
		}		
	}
    /**
     * Sets available texts in system language.
     */
	public static void Setup()
	{
		// Logs the system language on every call, including calls that change nothing because both
		// tables already exist. Concatenating the enum prints its member name.
		Debug.Log("SystemLanguage["+Application.systemLanguage+"]");
		// Builds english only on the first call, or after english has been set back to null.
		// Repeated calls keep the existing instance, along with any field values that other code
		// has assigned to it since.
		if(english==null)
		{
			english = new UiLanguage();
			// Each field is assigned separately. A new field added to the class needs its own line
			// here and in the Chinese block, or getText returns null for its key in that language.
			english.play = "PLAY";
			english.back = "BACK";
			english.upgrade = "UPGRADE";
			english.training = "TRAINING";
			english.countinue_game = "CONTINUE GAME";
			english.exit = "EXIT";
			english.yes = "YES";
			english.no = "NO";
			english.ok = "OK";
			english.save = "SAVE GAME";
			english.about = "ABOUT";
			english.credits = "CREDITS";
			english.lor = "ABOUT BEARS VS VAMPIRES";
			english.price = "PRICE";
			english.share = "SHARE";
			english.game_saved = "GAME SAVED";
			english.game_won = "GAME WON";
			english.game_over = "GAME OVER";
			
			// These two texts are returned by the keys "usercancelled" and "msg iap error".
			english.iap_usercancelled = "Payment cancelled";
			english.msg_iap_error = "No products available";
			
			// upgrades
			english.upgerde_life = "LIFE";
			// Short uppercase labels for the upgrade screen, returned by the space-separated
			// "upgrade ..." keys in getText.
			english.upgrade_build_time = "BUILD TIME";
			english.upgrade_damage = "DAMAGE";
			english.upgrade_bear_c1_magus_treats = "TREATS";
			english.upgrade_bear_c1_magus_sunrise = "SUNRISE";
			english.upgrade_bear_c1_fly_barrel = "BARREL DAMAGE FOR BASE";
			english.upgrade_bear_c1_gun_rabbit_garlic = "GARLIC";
			english.upgrade_bear_c1_gun_rabbit_bomb = "BOMB";
			english.upgrade_bear_c1_gun_rabbit_holy = "HOLY";
			english.upgrade_bear_c1_chinese_stone = "STONE";
			english.upgrade_bear_c1_chinese_garlic = "GARLIC";
			english.upgrade_bear_c1_chinese_bomb = "BOMB";
			english.upgrade_bear_c1_mace_personal_damage = "PERSONAL DAMAGE";
			english.upgrade_bear_c1_mace_bears_damage = "BEARS DAMAGE";
			
			//--- DOCUMENTATION -RULES
			// c1 units
			english.description_bear_c1_box = "Boris. Don’t mess with bear Boris, his heavy punches will destroy anyone and anything. A former blacksmith, doesn’t really need a weapon.";
			// Unit descriptions, returned by getText for keys of the form "bear_c1_name".
			english.description_bear_c1_mace = "Bob. The Captain of  bears, the bone-breaker that is always in a bad mood, a destroyer, will break anything with one swing.";
			english.description_bear_c1_archer = "Sir Robin. The best archer you can find. Has a good eye, hits the apple from 200 yards, never miss.";
			english.description_bear_c1_chinese = "Mr. Young. The stone collector bear, carries a bag of stones with him. Doesn’t mind getting rid of the stones when needed.";
			english.description_bear_c1_fly = "Icarus. Has always love to fly, now fighting vampires with barrels, protecting the bears from the sky.";
			english.description_bear_c1_gun = "Mazay. Carries a heavy bunny gun, comes uninvited and feeds bunnies to everyone. His small fans are following him everywhere, helping him finish the vampires.";
			english.description_bear_c1_magus = "Northuberlum. An early age legendary alchemist and a medicine man. Knows all the healing plants and can heal the bears with one spell.";
			english.description_bear_c1_shield = "William. A bear you can trust and hide behind his back. His shield will stop any heavy vampire attack, but he doesn’t know how to fight.";
	
			// update c2
			english.upgrade_bear_c2_box_wave_damage = "WAVE DAMAGE";
			// Labels for the bear_c2 upgrades, returned by keys equal to the field names, except
			// for the engineer treatment group.
			english.upgrade_bear_c2_box_push_num = "PUSH AND KILL";

			english.upgrade_bear_c2_captain_artillery_damage = "ARTILLERY DAMAGE";
			english.upgrade_bear_c2_captain_bunny_targets = "THE EXPERT TARGETS";
			
			english.upgrade_bear_c2_engineer_sunrise_damage =  "SUNRISE DAMAGE";
			english.upgrade_bear_c2_engineer_sunrise_range = "SUNRISE RANGE";
			english.upgrade_bear_c2_engineer_treatment_power = "TREATMENT POWER";
			english.upgrade_bear_c2_engineer_treatment_duration = "TREATMENT DURATION";
			english.upgrade_bear_c2_engineer_treatment_range = "TREATMENT RANGE";
			
			english.upgrade_bear_c2_base_deserter_detection = "DESERTER DETECTION";
			
			english.upgrade_bear_c2_gunner_range_detection = "RANGE DETECTION";
												
			english.upgrade_bear_c2_pitcher_damage_shuriken = "SHURIKEN DAMAGE";
			english.upgrade_bear_c2_pitcher_damage_granade = "GRENADE DAMAGE";
			english.upgrade_bear_c2_pitcher_damage_molotow = "MOLOTOW DAMAGE";
			
			english.upgrade_bear_c2_plane_nuclear_bomb = "NUCLEAR BOMB";
						
			// c2 units
			english.description_bear_c2_box = "Iron Fist, the best boxer in the division. His punch crashes all the enemies on his way.";
			// The description of the captain unit is stored in description_bear_c2_captein and
			// read through the key "bear_c2_captain".
			english.description_bear_c2_pitcher = "The Bomberman, an expert in explosives, member of the elite assault troops. An excellent assault pioneer who fears nothing.";
			english.description_bear_c2_captein = "Captain Bear. The Bears Army hero. Fearless and brave, the most decorated bear officer of the war, and that’s saying something.";
			english.description_bear_c2_sniper = "Igor Petrenko, a skilled sniper, high up among the elite. Was awarded the title of distinguished sniper.";
			english.description_bear_c2_shield = "Bon “The metal bone”. Army’s special force, a soldier that can be trusted. Would cover a bears’ back from danger in any situation.";
			english.description_bear_c2_engineer = "Dr. Gamma, not only a good soldier, also a great scientist. New technology fascinates him, his experiments in radioactivity led to the unexpected discovery of gamma rays.";
			english.description_bear_c2_plane = "Erich Bong, is the Bears Empire fighter ace, who is recognized for having shot down more enemy aircraft than any pilot in history.";
			english.description_bear_c2_katiusha = "Ian Kostikov, a sniper hater, had troubles with aiming in the past, now he doesn’t need to be good, his cannon will hit all the targets.";
			english.description_bear_c2_gunner = "The observer. Always relaxed until the point the Bear base is getting attacked. He doesn’t feel fear at all.";
			english.description_bear_c2_base = "The Commander Center for all operation and strategies taken against Vampire expansion.";
			
			//-------- LORE
			english.briefing_l1 = "A burning human city covered in flames become a Beacon for Bears to exit their caves into an unknown World. Humans asked Bears help when fighting against Vampires.";
			// Story texts, one per briefing key from briefing_l1 to briefing_l20.
			english.briefing_l2 = "After saving the city, the wounded King has promised to share humans knowledge’s with Bears if they will become their confederate.";
			english.briefing_l3 = "Bears were surprised that humans for centuries were able to extract honey and use to increase their power of body and mind. With such a new believe was founded where bees are the angels that are caring the energy of the sun through honey, transforming those who use it into braves warriors.";
			english.briefing_l4 = "Liberating kingdom after kingdom from Vampires, evolving, learning, creating - Bears discovered a magical powder that can destroy all that stands in their way.";
			english.briefing_l5 = "In their journey Bears met other species of the brethren, that look different but have the same mind. Fighting together was their goal and destiny.";
			english.briefing_l6 = "Because of their black heart - Vampires didn't have any honor and loyalty. One of them betrayed his tribe and spreaded the gossip that the sun is caged into the clouds by the Master magician of vampires who’s hiding in the main Citadele.";
			english.briefing_l7 = "This battle was not the last but an important one, there was a chance that Bears could find out where the Magician Vampire is located and destroy his coward spell.";
			english.briefing_l8 = "In order to save the world, Bears had to fight not only with Vampires but also the nature itself, Their journey lied through the coldest place in the world, Yadul Inghetat (Bear Language - Frozen hell).";
			english.briefing_l9 = "After fighting with “Yadul Inghetat” they have to confront the Stone. Their way lies through a land covered with lots of old castles, like a forest full of trees, a dark forest, an evil one.";
			english.briefing_l10 = "Having passed such a long and dangerous path, Bears realized that not only the Sun can give power, but also the Unity can give strength to move forward and fight for good, for their homes.";
			english.briefing_l11 = "After years of wars and exile, Vampires came back with new, advanced technologies, able to make the world a hell.";
			english.briefing_l12 = "After the first victory, the Bears understood that the Vampires returned not only to resign, but to the Second World War. The Bears Alliance with the People was created again.";
			english.briefing_l13 = "The road to the liberation of the World from Vampires led the Bears away from their home, they were amazed at how great the Vampire Empire had become.";
			english.briefing_l14 = "The Jungle, a dangerous place for a simple man, but for a Bear is like a playground.";
			english.briefing_l15 = "The power of the Bears was more than enough in the past War, but in the Second War they needed a greater force to defeat the Vampires. A force based on the development and application of science.";
			english.briefing_l16 = "All of the docs taken from the Vampires had the information of creating powerful weapons, critical for Bears victory.";
			english.briefing_l17 = "Vampires have begun to use science in their favor, creating mutants who can regenerate their lives.";
			english.briefing_l18 = "While the Vampires were creating mutants, the Bears developed flight technology and began to attack the Vampires.";
			english.briefing_l19 = "The Vampires began to mobilize the soldiers. Because of the torrential winter, thousands of Vampires were dropping their positions without even a bit of resistance.";
			english.briefing_l20 = "Bears have understood that Vampires have begun a total mobilization. Vampires have found a way to escape, a backup plan in case of a loss.";
			
			// about campaigns
			english.about_campaign_1_description = "A Vampire Empire is expanding towards humanity, destroying everything in its way. A new dark era is raging over what was peaceful one time. Humans are losing the war, they are helpless and desperate, only a few cities survived and now they are burning in flames. Leaving their caves, bears are trying to help people in their fight against vampires. Their power is raw, but their hearts are brave, they still have to learn secrets and tactics of war.\n" + 
					"Tips:\n1. Bob could not be seduced\n2.Mr.Young garlic ability decrease enemy damage\n3.William could not be seduced or metamorphosed\n4.Mazay bunny garlic ability froze seduction and decrease enemy damage\n5.Mazay bunny holly water ability stops seductive vampire to metamorphosed herself and disable tornado for vampire with scythe before vampire dies\n";
			// Joined at compile time from two literals. The second starts with "\n", so the tips
			// begin on a new line. The tips themselves are numbered with embedded "\n" breaks
			// inside one string.
			english.about_campaign_2_description = "After years of delightful peace, the vampire army is preparing for a new war, known in history as Second World War.  Mastering the secrets of the new, advanced technology, their desire is to concur the world increases from day to day. The maps should be redrawn, the land should be reconquered, the bears empire should fall. At the same time, massive industrialization leads humans and bears to prosperity and economy grow. Being aware of Vampires intention they are training the soldiers and building new weapons, preparing for another wave of enemies.  Brave heroes are joining the forces to fight the evil, now or never!." +
					"\nTips:\n1. Use Dr. Gamma to detect Sunkis mines\n2. Teddie Solvak can be detected by Igor Petrenko or Base if upgraded\n3. Helmut Heydrich on Airplane can be destroyed by Ian Kostikov\n4. Use Bon as a turret\n5. Igor Petrenko can shoot Margaret\n6. Use The expert to set mines on the battle field";					
			// Shown through the key "campaign_3_about".
			english.about_campaign_3_description = "Coming Soon !";
			// Shown through the key "campaign_please_visit", alongside the campaign texts.
			english.about_please_visit = "For more details please visit:";
			
			//------------ TRAINING FIRST GAME
			english.ftu_game_select_bears = "Open the bears selection panel";
					
			// Prompts for the ftu_ steps, each returned by a key identical to its field name.
			english.ftu_game_bear_mace = "Select bear with mace";
			english.ftu_game_bear_archer = "Select bear with bow";
			english.ftu_game_bear_chinese = "Select pitcher bear";
			english.ftu_game_bear_gun =	"Select kamikadze bear";
			english.ftu_game_bear_magus = "Select bear magus";
			english.ftu_game_bear_fly = "Select flying bear";						
			
			english.ftu_game_build_bear = "Build the bear";
			
			english.ftu_game_ability_panel = "Open the ability panel";
			// Multi-line prompts use "\n" between lines. The magus text also uses "\t" after
			// "Sunrise:", so how it appears depends on how the displaying UI renders a tab.
			english.ftu_game_ability_bear_mace = "Bear with the mace. Has the following abilities:\nIncrease self damage\nIncrease the damage to the entire team";
			english.ftu_game_ability_bear_chinese = "Chinese bear. Has the following abilities:\nA throw of garlic that reduces the damage done by the enemy\nThrowing a bomb causes considerable damage";
			english.ftu_game_ability_bear_gun = "The bear is a kamikaze. After death, explodes. Has the following abilities:\nShooting a rabbit with garlic, exploding damage also reduces the damage done by the enemy\nSterling with a rabbit with holy water, causes considerable damage.";
			english.ftu_game_ability_bear_magus = "Bear magician. Has the following abilities:\nSunrise:\tDeals damage to three enemies.\nHealing aura: heals itself and its closest allies";
			english.ftu_game_ability = "Activate the available ability";
			
			// Long help texts for the strategy, save, barrel and pause controls. They are returned
			// as single strings with no breaks.
			english.ftu_game_strategy_button = "The strategy button allows you to change the first and last bears in places, as well if there are empty places after first bear in attack then bears with far attack will take those places";	
			english.ftu_game_save_game = "Saves the current state of the game, which can be restored after the application is restarted.";
			english.ftu_game_bear_fly_barrel = "To drop the bomb, click on the barrel";
			english.ftu_game_pause = "Pause game: Allows enable and disable all sound, save or restart current level, also quit from level.";
			
			english.ftu_menu_upgrade_button = "You have enough gold to upgrade characters";
			english.ftu_menu_upgrade_characters = "Choose an available character for the upgrade";
			english.ftu_menu_upgrade_gold = "Available gold for purchase units upgrades";
			english.ftu_menu_upgrade_buy_sell = "To purchase an unit upgrade, click + for sale -";
			english.ftu_menu_upgrade_price = "Price per one step of upgrade";
					
			// ftu_first_level, ftu_skip and ftu_replay are the prompt and button texts for
			// starting, skipping and retrying training.
			english.ftu_first_level = "START TRAINING?";
			english.ftu_gold = "Gold earned at the level when vampire was killed";
			english.ftu_mana = "Mana is constantly increasing. Used to purchase bears and abilities";
			english.ftu_counter = "Displays the number of live bears at the level";
			english.ftu_speed = "Changing of gameplay speed";
			english.ftu_skip = "SKIP TRAINING";
			english.ftu_replay = "Training failed, replay?";
			
			// Last English assignment. The Chinese block below is checked independently.
			english.ftu_completed = "Training Completed. Let's play...";
			
		}
		
		
				
		// Runs under its own null check, so english and chinese are each built at most once. If
		// one of them is set back to null, only that one is rebuilt on the next Setup call.
		if(chinese==null)
		{
			// A fresh instance with every field null; the lines below fill it in.
			chinese = new UiLanguage();
			chinese.play = "开始游戏";
			chinese.back = "返回游戏";
			chinese.upgrade = "升級";
			chinese.training = "培訓";
			chinese.countinue_game = "继续游戏";
			chinese.exit = "退出";
			chinese.yes = "是的";
			chinese.no = "不是";
			// The ok label is the same Latin text as in English.
			chinese.ok = "OK";
			chinese.save = "存档";
			chinese.about = "关于";
			chinese.credits = "鸣谢";
			chinese.lor = "关于熊和吸血鬼";
			// This value and several upgrade labels below end with a space. getText returns them
			// with that space unchanged.
			chinese.price = "价格 ";
			chinese.share = "分享";
			chinese.iap_usercancelled = "付款已取消";
			
			chinese.upgerde_life = "寿命";
			chinese.upgrade_build_time = "搭建时间";
			chinese.upgrade_damage = "损伤";
			chinese.upgrade_bear_c1_magus_treats = "补给 ";
			chinese.upgrade_bear_c1_magus_sunrise = "日出 ";
			chinese.upgrade_bear_c1_fly_barrel = "木桶伤害 ";
			chinese.upgrade_bear_c1_gun_rabbit_garlic = "兔子大蒜 ";
			chinese.upgrade_bear_c1_gun_rabbit_bomb = "兔子炸弹 ";
			chinese.upgrade_bear_c1_gun_rabbit_holy = "神圣 ";
			chinese.upgrade_bear_c1_chinese_stone = "石头 ";
			chinese.upgrade_bear_c1_chinese_garlic = "大蒜 ";
			chinese.upgrade_bear_c1_chinese_bomb = "炸弹 ";
			chinese.upgrade_bear_c1_mace_personal_damage = "单人伤害 ";
			chinese.upgrade_bear_c1_mace_bears_damage = "熊伤害 ";
			// Each Chinese description keeps the Latin character name in front, the same as the
			// English text.
			chinese.description_bear_c1_box = "Boris. 最好不要惹怒鲍里斯熊， 他的拳头可以摧毁任何东西，任何人。他不需要任何的武器，因为他以前就是铁匠。";
			chinese.description_bear_c1_mace = "Bob. 熊队的队长， 出名的破坏者，暴躁的心情让他称为一个毁灭者，一拳就能打破一切事物。";
			chinese.description_bear_c1_archer = "Sir Robin. 这是最好的弓箭手，瞄准精准，射击200码，从来不会偏靶。";
			chinese.description_bear_c1_chinese = "Mr. Young. 石头的收集者，无论走到哪里身上都会跟有一袋石头，作为武器会毫不犹豫地倾囊而出。";
			chinese.description_bear_c1_fly = "Icarus. 喜欢在天空翱翔，空中战士，木桶是他武器。";
			chinese.description_bear_c1_gun = "Mazay. 身上佩戴着沉重的兔子手枪，不请自来的神枪手。他走到哪里，他的小粉丝们就跟到哪里，帮助他消灭吸血鬼们。";
			chinese.description_bear_c1_magus = "Northuberlum. 早年传奇的炼金术士和药师。通晓所有的药理而且可以通过咒语来治疗熊们。";
			chinese.description_bear_c1_shield = "William. 一只可以帮你挡住任何伤害的熊。他的盾牌可以抵挡任何吸血鬼的重创，但是他的战斗能力很弱。";
			
			// Chinese labels for the bear_c2 upgrades. They are read through the same keys as the
			// English ones.
			chinese.upgrade_bear_c2_box_wave_damage = "波浪伤害";
			chinese.upgrade_bear_c2_box_push_num = "推杀";
			
			chinese.upgrade_bear_c2_captain_artillery_damage = "炮兵伤害";
			chinese.upgrade_bear_c2_captain_bunny_targets = "专家目标";
			
			chinese.upgrade_bear_c2_engineer_sunrise_damage =  "日出伤害";
			chinese.upgrade_bear_c2_engineer_sunrise_range = "日出范围";
			chinese.upgrade_bear_c2_engineer_treatment_power = "治疗能力";
			chinese.upgrade_bear_c2_engineer_treatment_duration = "治疗持续时间";
			chinese.upgrade_bear_c2_engineer_treatment_range = "治疗范围";
			
			chinese.upgrade_bear_c2_base_deserter_detection = "逃兵检测";
			
			chinese.upgrade_bear_c2_gunner_range_detection = "伤害范围";
												
			chinese.upgrade_bear_c2_pitcher_damage_shuriken = "手里剑伤害";
			chinese.upgrade_bear_c2_pitcher_damage_granade = "手榴弹伤害";
			chinese.upgrade_bear_c2_pitcher_damage_molotow = "莫洛托夫伤害";
			
			chinese.upgrade_bear_c2_plane_nuclear_bomb = "核弹";
			
			chinese.description_bear_c2_box = "铁拳，是该师中最好的拳击手。 他的拳头在途中撞毁了所有的敌人。";
			chinese.description_bear_c2_pitcher = "炸弹人，炸药专家，精锐突击部队成员。 一个无所畏惧的优秀突击先锋。";
			chinese.description_bear_c2_captein = "熊队长。 熊军英雄。 无所畏惧，勇敢，战争中军功章最多的熊官，那是在说明着什么";
			chinese.description_bear_c2_sniper = "伊戈尔·佩特伦科，一名熟练的狙击手，在精英中名列前茅。 被授予杰出狙击手称号。";
			chinese.description_bear_c2_shield = "Bon“金属骨”。 陆军的特种部队，可以信赖的士兵。 在任何情况下都可以在任何危险中成为拯救后援。";
			chinese.description_bear_c2_engineer = "伽玛博士，不仅是一名优秀的士兵，也是一位伟大的科学家。 新技术令他着迷，他在放射性方面的实验中意外发现了伽马射线。";
			chinese.description_bear_c2_plane = "埃里希·邦，是熊队帝国的战斗机王牌，他因击落敌人的飞机数量超过历史上的任何飞行员而获得认可。";
			chinese.description_bear_c2_katiusha = "狙击手仇恨者伊恩·科斯蒂科夫过去瞄准时不准，现在他不只是好，他的大炮会击中所有目标。";
			chinese.description_bear_c2_gunner = "观察员。 在熊基地受到攻击之前处在放松阶段。 他根本不会感到害怕。";
			chinese.description_bear_c2_base = "针对吸血鬼扩张采取的所有行动和战略的指挥中心。";
			
			// Assigned in a different order from the English block. Order has no effect, because
			// each line writes its own field.
			chinese.game_saved = "游戏已保存";			
			chinese.game_over = "游戏结束";
			chinese.game_won = "游戏过关";			
			
			// Chinese text for the "msg iap error" key.
			chinese.msg_iap_error = "没有商品";
			// LOR IN CHINESE
			chinese.briefing_l1 = "一座燃烧着熊熊烈火的人类城市成为了熊们走出它们洞穴来到这个未知世界的标灯。在与吸血鬼抗衡的战斗中，人类向熊们发出求救。";
			// Chinese story texts for briefing_l1 to briefing_l20, read through the same keys as
			// English.
			chinese.briefing_l2 = "战斗胜利后，满身伤痕的国王承诺如果熊们成为人类的联盟，人类就会与熊们分享人类的知识。";
			chinese.briefing_l3 = "熊们很惊讶， 长久以来人类都在用提取出来的蜂蜜来提高心里和身体的能量。熊们深深的相信， 蜜蜂就像天使一样通过蜂蜜来传输太阳的能量，而这些能量将使用他们的人变成强大的勇士。";
			chinese.briefing_l4 = "自从熊们帮助人类从吸血鬼的统治下解放出来以后， 不断接触，学习，实践 - 它们逐渐发现了一种神奇的魔粉，它可以无坚不摧。";
			chinese.briefing_l5 = "在熊们学习的过程当中， 它们接触到了其他的种类的弟兄，他们长相各有千秋，但是想法却如出一辙。";
			chinese.briefing_l6 = "因为吸血鬼的黑心，他们并不知道什么是荣誉，什么是忠诚。自己人竟然背叛了自己的部落，散播谣言：太阳被藏在城堡里的吸血鬼魔术师锁在了云里面。";
			chinese.briefing_l7 = "这场战役不是最后一场，但是却是至关重要的，熊类本来可以找到吸血鬼魔术师并且摧毁他的魔咒。";
			chinese.briefing_l8 = "为了拯救世界，熊类不仅要对抗吸血鬼，还要应对自然对他们的挑战，因为他们要面对世界上最寒冷的地方， Yadul Inghetat（极寒地狱）。";
			chinese.briefing_l9 = "对抗“极寒地狱”之后，他们还要面对巨石。他们要通过许多许多的古堡，还有茂密的森林，漆黑一片的森林，让人毛骨悚然。";
			chinese.briefing_l10 = "经过漫长而艰险的路程，熊类意识到太阳不仅能带来力量， 团结还能带来能使他们为了保卫家园而需要的勇气。";
			chinese.briefing_l11 = "经过多年的战争和流亡，吸血鬼带了更新，更先进技术回来，足够能够让这个世界成为一个地狱";
			chinese.briefing_l12 = "在第一次胜利之后，熊队明白吸血鬼不仅要回来，还要回到第二次世界大战。 熊与人类再次联盟。";
			chinese.briefing_l13 = "在解放从吸血鬼统治的世界的道路上，熊们离开了他们的家，他们对吸血鬼帝国的成就感到惊讶。";
			chinese.briefing_l14 = "丛林，对于一个简单的人来说是一个危险的地方，但对于熊来说就像一个游乐场。";
			chinese.briefing_l15 = "在过去的战争中，熊的力量绰绰有余，但在第二次战争中，他们需要更大的力量来击败吸血鬼。 一支基于科学发展和应用的力量。";
			chinese.briefing_l16 = "从吸血鬼那里获取的所有文件都有创造强大武器的信息，这对熊队的胜利至关重要。";
			chinese.briefing_l17 = "吸血鬼已经开始利用科学，创造出可以重建生命的突变体。";
			chinese.briefing_l18 = "当吸血鬼制造突变体时，熊队开发了飞行技术并开始攻击吸血鬼。";
			chinese.briefing_l19 = "吸血鬼开始动员士兵。 由于暴风雨的冬天，成千上万的吸血鬼在没有一点阻力的情况下放弃了他们的位置。";
			chinese.briefing_l20 = "熊已经明白，吸血鬼已经开始全面动员。 吸血鬼已经找到了逃生的方法，一个失败的备用计划。";
			// about campaigns
			chinese.about_campaign_1_description = "吸血鬼帝国正在慢慢吞噬人类， 摧毁之势，势不可挡。黑暗时代正在取代一度由人类建立的和平时代。人类失去了抗衡力， 变得孤立无援，濒临绝望。只有几个城市没有沦陷， 但也是战火连连。熊们纷纷走出洞穴， 尝试着帮助人类对抗吸血鬼。虽然它们没有经过训练，但是它们有着一颗勇敢的心，它们仍需要学习战争的意义和策略。\n" + 
					"提示:\n1. Bob 不能被诱惑\n2.Mr.Young 大蒜可以减少敌人造的伤害\n3.William 不能被诱惑或者改变\n4.Mazay 兔子大蒜可以抵挡诱惑和减少敌人的伤害\n5.Mazay 兔子圣水可以阻止吸血鬼变身 並在吸血鬼死亡之前用鐮刀禁用吸血鬼龍捲風";
			// Built by joining two literals like the English version. The tips start after a
			// leading "\n".
			chinese.about_campaign_2_description = "经过多年的和平，吸血鬼军队正在为一场新的战争做准备，这场战争在历史上被称为第二次世界大战。 掌握机密的新高科技，他们渴望征服世界的野心在不断的成长。领域应该扩大，疆域应该被征服，熊帝国应该灭亡。与此同时，大规模的工业化导致人类和熊市繁荣发展。 他们意识到吸血鬼的意图，正在训练士兵并制造新的武器，正在为另一波敌人做准备。 勇敢的英雄正在加入对抗邪恶的力量，迫在眉睫！" + 
					"\n提示:\n1. 使用Dr.Gamma检测Sunkis地雷\n2. 如果升级，可以通过Igor Petrenko或Base检测Teddie Solvak\n3. 飞机上的Helmut Heydrich可以被Ian Kostikov摧毁\n4. 使用Bon作为炮塔\n5. Igor Petrenko可以射杀 Margaret\n6. 使用The expert在战场上设置地雷";					
			// This value starts with a space, which getText returns unchanged.
			chinese.about_campaign_3_description = " 快來了！";
			chinese.about_please_visit = "更多详细资料请浏览";
			// help section
			//------------ TRAINING FIRST GAME
			chinese.ftu_game_select_bears = "打开熊们的选项";
					
			// Chinese prompts for the ftu_ keys. They share the keys and field names of the
			// English prompts.
			chinese.ftu_game_bear_mace = "选择带木棒的熊";
			chinese.ftu_game_bear_archer = "选择带弓箭的熊";
			chinese.ftu_game_bear_chinese = "选择投手熊";
			chinese.ftu_game_bear_gun =	"选择爆炸熊";
			chinese.ftu_game_bear_magus = "选择魔法熊";
			chinese.ftu_game_bear_fly = "选择会飞的熊";						
			
			chinese.ftu_game_build_bear = "创建熊";
			
			chinese.ftu_game_ability_panel = "打开能力栏";
			chinese.ftu_game_ability_bear_mace = "带棒子的熊有以下能力:\n增强杀伤力\n增强整个队伍的杀伤力";
			chinese.ftu_game_ability_bear_chinese = "中国熊有以下能力:\n投掷大蒜可以减少敌人的伤害\n扔炸弹可以产生一定的杀伤力";
			chinese.ftu_game_ability_bear_gun = "炸弹熊死后自爆，有以下能力:\n用大蒜打兔子，爆炸伤害威力同时也可以减少敌人造成的伤害\n带圣水的兔子对敌人造成伤害可以减少敌人造成的杀伤力.";
			// Keeps the same "\n" and "\t" layout as the English magus text.
			chinese.ftu_game_ability_bear_magus = "魔法熊有以下能力:\n旭日东升:\t应付三个敌人的伤害.\n治疗光环:自愈和治愈最近的联盟";
			chinese.ftu_game_ability = "启动可用的能力";
			
			chinese.ftu_game_strategy_button = "战略按键使你可以调换第一和最后一只熊的位置，第一只熊被攻击后如果有空位，最远收到攻击的那只熊会取代那个位置";
			chinese.ftu_game_save_game = "存储当前的游戏，应用重新开始后可以恢复";
			chinese.ftu_game_pause = "暂停游戏: 可以启用和关闭声音，存储或重启当前级别，也可以退出级别";
			
			chinese.ftu_game_bear_fly_barrel = "要放炸弹，点击桶";
			
			chinese.ftu_menu_upgrade_button = "你有足够的金币升级角色";
			chinese.ftu_menu_upgrade_characters = "选择一个可用的角色升级";
			chinese.ftu_menu_upgrade_gold = "部件升级可用的金币";	
			chinese.ftu_menu_upgrade_buy_sell = "要买部件升级，点击+出售-";
			chinese.ftu_menu_upgrade_price = "一次升级的价钱";
					
			chinese.ftu_first_level = "开始训练";
			chinese.ftu_skip = "跳过训练";
			chinese.ftu_replay = "训练失败，重来?";
			chinese.ftu_gold = "当杀掉吸血鬼当前级别赚到的金币";
			chinese.ftu_mana = "法力 迅速增加。可用于买熊和能力";
			chinese.ftu_counter = "显示当前级别活着熊的数量";
			// Text for the ftu_speed key.
			chinese.ftu_speed = "改變遊戲速度";
			
			// Last Chinese assignment; after this, both tables are ready for getText.
			chinese.ftu_completed = "训练结束。开始游戏….";
		}
	}
	
   /// <summary>
   /// Reads a table from a file. It returns null when Tools.loadFile yields null; otherwise it
   /// returns a new instance parsed from the JSON text.
   /// </summary>
   private static UiLanguage LOAD(String file_name)
   {
       // The null check below covers only a null result from Tools.loadFile; other content goes
       // straight to the parser.
       String lang = Tools.loadFile(file_name);
       if (lang == null)
       {           
           return null;
       }
       // JsonUtility fills only the public instance fields found in the JSON and leaves missing
       // ones null. The static english and chinese fields are not touched, so a loaded table still
       // has to be assigned to one of them before getText can return its text.
       return JsonUtility.FromJson<UiLanguage>(lang);
   }

   /// <summary>
   /// Writes one table as JSON to the named file through Tools.saveFile.
   /// </summary>
   private static void SAVE(UiLanguage ui_language, String file_name)
   {
       // JsonUtility.ToJson writes the public instance string fields of the given table. Static
       // fields such as english and chinese are not part of the output.
       String jsonUiLanguage = JsonUtility.ToJson(ui_language);
       // The file is written only when serialization returns a string.
       if (jsonUiLanguage != null)
       {
           Tools.saveFile(file_name, jsonUiLanguage);
       }
   }

   /// <summary>
   /// Removes the named file through Tools.deleteFile. Tables already built in memory are not
   /// affected.
   /// </summary>
   public static void DELETE(String file_name)
   {
       // Deletion is left entirely to Tools.deleteFile. This method adds no check of its own.
       Tools.deleteFile(file_name);
   }
}
