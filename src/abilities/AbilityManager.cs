/*
 * Drives an in-game ability panel with four bear groups, each owning two timed abilities shown on
 * a left and a right button. The constructor finds the UI elements by hierarchy path, picks a
 * sprite set by LevelManager.COMPANY and, for values 1 and 2, builds all eight Ability objects
 * through C1 or C2. SetActive then binds one group's pair to the shared left/right images. Each
 * frame, Update refreshes button interactability from the access checks and ticks every Ability
 * through its idle, active and cooldown phases. State packs or restores that whole state, and
 * Restart returns every ability to idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class AbilityManager
{
    /// <summary>
    /// UI images found once in the constructor; the left/right pair is shared by whichever two
    /// abilities the current selection binds.
    /// </summary>
    private Image image_icon, left_ability, left_ability_background,
        right_ability, right_ability_background, image_bears_abilities_0,
        image_bears_abilities_1, image_bears_abilities_2,
        image_bears_abilities_3;

    /// <summary>
    /// The four bear buttons select a group; the left and right buttons are the only controls for
    /// the bound abilities.
    /// </summary>
    private Button button_icon, button_bears_abilities_0,
        button_bears_abilities_1, button_bears_abilities_2,
        button_bears_abilities_3, button_ability_left, button_ability_right;
    
    /// <summary>
    /// Sprite set picked from the constructor argument by LevelManager.COMPANY (1 → element 0, 2 →
    /// element 1, 3 → element 2).
    /// </summary>
    private GameUIController.SpriteSequence sprites_abilities;
    /// <summary>
    /// Per-group sprite arrays read at fixed indices: 0 and 1 give the menu icon's normal and
    /// pressed sprites, 2 and 3 the first ability's active and inactive sprites, 4 and 5 the second
    /// ability's.
    /// </summary>
    private Sprite[] abilities_0, abilities_1, abilities_2, abilities_3;
    private Sprite sprite_menu_button_active,
        sprite_menu_button_inactive;

    private LevelManager level_manager;

    /// <summary>
    /// The two abilities currently bound to the left and right buttons, reassigned by SetActive.
    /// </summary>
    private Ability ability_left, ability_right;
    /// <summary>
    /// Eight slots: group g owns indices 2g and 2g+1, so group 2 owns 4 and 5. Slots stay null
    /// unless C1 or C2 fills them.
    /// </summary>
    private Ability[] abilitys;

    /// <summary>
    /// When true, SetActive and Update leave the interactable flags of the bear and left/right
    /// buttons alone, but abilities still tick.
    /// </summary>
    public bool manual_control = false;
    /// <summary>
    /// Selected bear group, 0 to 3; the value drives both the sprite choice and the bound ability
    /// pair.
    /// </summary>
    private int select;

    /// <summary>
    /// Per-group predicates that enable the bear buttons; they stay null unless C1 or C2 assigns
    /// them, and Update treats null as unavailable.
    /// </summary>
    private Func<bool>  accessibility_abilities_bear_0,
                        accessibility_abilities_bear_1,
                        accessibility_abilities_bear_2,
                        accessibility_abilities_bear_3;

    /// <summary>
    /// Builds the panel: element lookups first, then the COMPANY-specific abilities, then the
    /// left/right controls. SetActive(0) must come after C1/C2 because it reads abilitys[0] and
    /// abilitys[1].
    /// </summary>
    public AbilityManager(GameUIController.SpriteSequence[] sprites_abilities, LevelManager level_manager)
    {
        this.level_manager = level_manager;
        this.abilitys = new Ability[8];

        // Every later Find call is relative to this group, so renaming nodes under
        // GameUI/bear_abilities changes these paths.
        RectTransform group_abilities = (GameObject.Find("GameUI/bear_abilities").transform as RectTransform);
        var transform_icon = group_abilities.Find("icon");
        button_icon = transform_icon.GetComponent<Button>();
        image_icon = transform_icon.GetComponent<Image>();

        button_bears_abilities_0 = (group_abilities.Find("GroupAbility/bear_0/icon").GetComponent<Button>());
        button_bears_abilities_1 = (group_abilities.Find("GroupAbility/bear_1/icon").GetComponent<Button>());
        button_bears_abilities_2 = (group_abilities.Find("GroupAbility/bear_2/icon").GetComponent<Button>());
        button_bears_abilities_3 = (group_abilities.Find("GroupAbility/bear_3/icon").GetComponent<Button>());

        image_bears_abilities_0 = (group_abilities.Find("GroupAbility/bear_0/icon").GetComponent<Image>());
        image_bears_abilities_1 = (group_abilities.Find("GroupAbility/bear_1/icon").GetComponent<Image>());
        image_bears_abilities_2 = (group_abilities.Find("GroupAbility/bear_2/icon").GetComponent<Image>());
        image_bears_abilities_3 = (group_abilities.Find("GroupAbility/bear_3/icon").GetComponent<Image>());

        // Only COMPANY values 1 and 2 call a setup method that creates abilities and access
        // checks. Value 3 loads sprites only, and any other value skips the sprite assignment as
        // well.
        switch (LevelManager.COMPANY)
        {
            case 1: {
                this.sprites_abilities = sprites_abilities[0];
                abilities_0 = this.sprites_abilities.ability_0;
                abilities_1 = this.sprites_abilities.ability_1;
                abilities_2 = this.sprites_abilities.ability_2;
                abilities_3 = this.sprites_abilities.ability_3;

                C1();
                break;
            }
            case 2:
            {
                this.sprites_abilities = sprites_abilities[1];
                abilities_0 = this.sprites_abilities.ability_0;
                abilities_1 = this.sprites_abilities.ability_1;
                abilities_2 = this.sprites_abilities.ability_2;
                abilities_3 = this.sprites_abilities.ability_3;

                C2();
                break;
            }
            case 3:
            {
                this.sprites_abilities = sprites_abilities[2];
                abilities_0 = this.sprites_abilities.ability_0;
                abilities_1 = this.sprites_abilities.ability_1;
                abilities_2 = this.sprites_abilities.ability_2;
                abilities_3 = this.sprites_abilities.ability_3;

                break;
            }
        }
        //  Способности в левой и правой части экрана.
        var transform_left = group_abilities.Find("left");
        button_ability_left = transform_left.GetComponent<Button>();
        left_ability_background = transform_left.GetComponent<Image>();
        left_ability = group_abilities.Find("left/Image").GetComponent<Image>();

        var transform_right = group_abilities.Find("right");
        button_ability_right = transform_right.GetComponent<Button>();
        right_ability_background = transform_right.GetComponent<Image>();
        right_ability = group_abilities.Find("right/Image").GetComponent<Image>();

        // Binds group 0's pair. The left/right references are still null at this point, so the
        // clearing step inside SetActive is skipped.
        SetActive(0);

        // Starts both bound fill images empty.
        left_ability.fillAmount = 0f;
        right_ability.fillAmount = 0f;

        image_icon.sprite = sprite_menu_button_active;
        var spriteState = new SpriteState();
        spriteState.pressedSprite = sprite_menu_button_inactive;
        button_icon.spriteState = spriteState;

        // Subscribes to the game UI's pause notification so clicks can be blocked while paused.
        GameUIController.PauseDelegate += setPause;
    }

    /// <summary>
    /// Returns every ability to idle with empty timers and a full bar. The loop calls each slot
    /// without a null check, so all eight slots are expected to be filled.
    /// </summary>
    public void Restart()
    {
        foreach (var ability in abilitys)
        {
            ability.Restart();
        }
    }
    
    /// <summary>
    /// Toggles raycastTarget on every clickable image, so paused UI ignores pointer clicks while
    /// staying visible.
    /// </summary>
    private void setPause(bool pause)
    {
        if (pause)
        {
            image_icon.raycastTarget = false;
            right_ability_background.raycastTarget = false;
            left_ability_background.raycastTarget = false;
            image_bears_abilities_0.raycastTarget = false;
            image_bears_abilities_1.raycastTarget = false;
            image_bears_abilities_2.raycastTarget = false;
            image_bears_abilities_3.raycastTarget = false;
        }
        else
        {
            image_icon.raycastTarget = true;
            right_ability_background.raycastTarget = true;
            left_ability_background.raycastTarget = true;
            image_bears_abilities_0.raycastTarget = true;
            image_bears_abilities_1.raycastTarget = true;
            image_bears_abilities_2.raycastTarget = true;
            image_bears_abilities_3.raycastTarget = true;
        }
    }

    public int GetActive()
    {
        return select;
    }

    /// <summary>
    /// Switches the panel to group `select`. It rebinds the left/right abilities, swaps the menu
    /// icon sprites and copies the new pair's sprites onto the shared images. Values outside 0 to 3
    /// match no case and leave the previous pair bound.
    /// </summary>
    public void SetActive(int select)
    {
        this.select = select;

        // Detaches the old pair from the shared fill images first, so their Update calls stop
        // writing progress into images that now belong to other abilities.
        if (ability_left != null)
            ability_left.SetSelectImage(null);

        if (ability_right != null)
            ability_right.SetSelectImage(null);

        // Example: select = 2 binds abilitys[4] to the left and abilitys[5] to the right, uses the
        // abilities_2 sprites, and disables only bear button 2.
        switch (select)
        {
            case 0:
                sprite_menu_button_active = abilities_0[0];
                sprite_menu_button_inactive = abilities_0[1];
                ability_left = abilitys[0];
                ability_right = abilitys[1];

                // In automatic mode the selected group's own bear button is made non-interactable,
                // and the other three are enabled.
                if (!manual_control)
                {
                    button_bears_abilities_0.interactable = false;
                    button_bears_abilities_1.interactable = true;
                    button_bears_abilities_2.interactable = true;
                    button_bears_abilities_3.interactable = true;
                }
                break;
            case 1:
                sprite_menu_button_active = abilities_1[0];
                sprite_menu_button_inactive = abilities_1[1];
                ability_left = abilitys[2];
                ability_right = abilitys[3];

                if (!manual_control)
                {
                    button_bears_abilities_0.interactable = true;
                    button_bears_abilities_1.interactable = false;
                    button_bears_abilities_2.interactable = true;
                    button_bears_abilities_3.interactable = true;
                }
                break;
            case 2:
                sprite_menu_button_active = abilities_2[0];
                sprite_menu_button_inactive = abilities_2[1];
                ability_left = abilitys[4];
                ability_right = abilitys[5];

                if (!manual_control)
                {
                    button_bears_abilities_0.interactable = true;
                    button_bears_abilities_1.interactable = true;
                    button_bears_abilities_2.interactable = false;
                    button_bears_abilities_3.interactable = true;
                }
                break;
            case 3:
                sprite_menu_button_active = abilities_3[0];
                sprite_menu_button_inactive = abilities_3[1];
                ability_left = abilitys[6];
                ability_right = abilitys[7];

                if (!manual_control)
                {
                    button_bears_abilities_0.interactable = true;
                    button_bears_abilities_1.interactable = true;
                    button_bears_abilities_2.interactable = true;
                    button_bears_abilities_3.interactable = false;
                }
                break;
        }
        // SpriteState is a struct, so it is read, edited and written back for the change to reach
        // the button.
        var spriteStateRight = button_ability_right.spriteState;
        spriteStateRight.disabledSprite = ability_right.sprite_inactive;
        button_ability_right.spriteState = spriteStateRight;
        var spriteStateLeft = button_ability_left.spriteState;
        spriteStateLeft.disabledSprite = ability_left.sprite_inactive;
        button_ability_left.spriteState = spriteStateLeft;
	    
        image_icon.sprite = sprite_menu_button_active;
        var spriteState = new SpriteState();
        spriteState.pressedSprite = sprite_menu_button_inactive;
        button_icon.spriteState = spriteState;

        // Binding the images lets each ability's Update drive their fill amount. SetSelectImage
        // also picks the fill method from the ability's current phase.
        ability_left.SetSelectImage(left_ability);
        ability_right.SetSelectImage(right_ability);

        // The background shows the active sprite and the inner fill image the inactive sprite, for
        // both left and right.
        left_ability_background.sprite = ability_left.sprite_active;
        left_ability.sprite = ability_left.sprite_inactive;

	    right_ability_background.sprite = ability_right.sprite_active;
	    right_ability.sprite = ability_right.sprite_inactive;
    }

    /// <summary>
    /// Per-frame tick. Unless paused, it recomputes button states in automatic mode, then advances
    /// every created ability.
    /// </summary>
    public void Update()
    {
        // Returning here also skips the ability ticks, so timers and cooldowns freeze during
        // pause.
        if (GameUIController.Pause)
            return;

        if (!manual_control)
        {
            // Each bear button follows its predicate every frame. A null predicate (COMPANY 3)
            // keeps the button disabled.
            if (accessibility_abilities_bear_0 != null && accessibility_abilities_bear_0())
                button_bears_abilities_0.interactable = true;
            else
            {
                button_bears_abilities_0.interactable = false;
            }

            if (accessibility_abilities_bear_1 != null && accessibility_abilities_bear_1())
                button_bears_abilities_1.interactable = true;
            else
            {
                button_bears_abilities_1.interactable = false;
            }

            if (accessibility_abilities_bear_2 != null && accessibility_abilities_bear_2())
                button_bears_abilities_2.interactable = true;
            else
            {
                button_bears_abilities_2.interactable = false;
            }

            if (accessibility_abilities_bear_3 != null && accessibility_abilities_bear_3())
                button_bears_abilities_3.interactable = true;
            else
            {
                button_bears_abilities_3.interactable = false;
            }

            // The left button stays clickable while its ability is active or cooling down, as well
            // as when it is available. The inner checks write `interactable` only when the value
            // changes.
            if (ability_left.build || ability_left.active)
            {
                if (!button_ability_left.interactable)
                    button_ability_left.interactable = true;
            }
            else if (ability_left.accessibility)
            {
                if (!button_ability_left.interactable)
                    button_ability_left.interactable = true;
            }
            else
            {
                if (button_ability_left.interactable)
                    button_ability_left.interactable = false;
            }

            // Same rule as the left button, applied to the right ability.
            if (ability_right.build || ability_right.active)
            {
                if (!button_ability_right.interactable)
                    button_ability_right.interactable = true;
            }
            else if (ability_right.accessibility)
            {
                if (!button_ability_right.interactable)
                    button_ability_right.interactable = true;
            }
            else
            {
                if (button_ability_right.interactable)
                    button_ability_right.interactable = false;
            }
        }

        // Null slots are skipped here, so this tick works even when no abilities were created.
        foreach (var ability in abilitys)
        {
            if (ability != null)
                ability.Update();
        }
    }

    /// <summary>
    /// Index 0 maps to the right ability and 1 to the left; any other index or a missing binding
    /// costs 0. The cost is the price only while that ability is idle.
    /// </summary>
    public int GetAbilityCost(int i)
    {
        switch (i)
        {
            case 0:
                {
                    if (ability_right != null)
                        return ability_right.Cost;

                    return 0;
                }
            case 1:
                {
                    if (ability_left != null)
                        return ability_left.Cost;

                    return 0;
                }
        }
        return 0;
    }

    /// <summary>
    /// Uses the same mapping as GetAbilityCost: 0 starts the right ability and 1 the left.
    /// Ability.SetActive itself ignores the call while the ability is active or cooling down.
    /// </summary>
    public void SelectAbility(int i)
    {
        switch (i)
        {
            case 0:
                ability_right.SetActive();
                break;
            case 1:
                ability_left.SetActive();
                break;
        }
    }

    /// <summary>
    /// Serves as both save and load: a null argument returns a freshly packed array, and a non-null
    /// array is restored into this manager, returning null.
    /// </summary>
    public byte[] State(byte[] data)
    {
        if (data == null)
        {
            data = new byte[4];

            // Slot 0 holds the selected group.
            Tools.set(ref data, 0, select);

            // Slot 1 packs two flags per ability: build at index 2k and active at 2k+1, so ability
            // 5 uses 10 and 11.
            int abilities_state_1 = 0;
            Tools.set(ref abilities_state_1, 0, abilitys[0].build);
            Tools.set(ref abilities_state_1, 1, abilitys[0].active);
            Tools.set(ref abilities_state_1, 2, abilitys[1].build);
            Tools.set(ref abilities_state_1, 3, abilitys[1].active);
            Tools.set(ref abilities_state_1, 4, abilitys[2].build);
            Tools.set(ref abilities_state_1, 5, abilitys[2].active);
            Tools.set(ref abilities_state_1, 6, abilitys[3].build);
            Tools.set(ref abilities_state_1, 7, abilitys[3].active);
            Tools.set(ref abilities_state_1, 8, abilitys[4].build);
            Tools.set(ref abilities_state_1, 9, abilitys[4].active);
            Tools.set(ref abilities_state_1, 10, abilitys[5].build);
            Tools.set(ref abilities_state_1, 11, abilitys[5].active);
            Tools.set(ref abilities_state_1, 12, abilitys[6].build);
            Tools.set(ref abilities_state_1, 13, abilitys[6].active);
            Tools.set(ref abilities_state_1, 14, abilitys[7].build);
            Tools.set(ref abilities_state_1, 15, abilitys[7].active);
            Tools.set(ref data, 1, abilities_state_1);

            // Slots 2+2k and 3+2k hold ability k's duration and cooldown timers; for example,
            // ability 3 uses slots 8 and 9.
            Tools.set(ref data, 2, abilitys[0].timer_duration);
            Tools.set(ref data, 3, abilitys[0].timer_build);
            Tools.set(ref data, 4, abilitys[1].timer_duration);
            Tools.set(ref data, 5, abilitys[1].timer_build);
            Tools.set(ref data, 6, abilitys[2].timer_duration);
            Tools.set(ref data, 7, abilitys[2].timer_build);
            Tools.set(ref data, 8, abilitys[3].timer_duration);
            Tools.set(ref data, 9, abilitys[3].timer_build);
            Tools.set(ref data, 10, abilitys[4].timer_duration);
            Tools.set(ref data, 11, abilitys[4].timer_build);
            Tools.set(ref data, 12, abilitys[5].timer_duration);
            Tools.set(ref data, 13, abilitys[5].timer_build);
            Tools.set(ref data, 14, abilitys[6].timer_duration);
            Tools.set(ref data, 15, abilitys[6].timer_build);
            Tools.set(ref data, 16, abilitys[7].timer_duration);
            Tools.set(ref data, 17, abilitys[7].timer_build);

            return data;
        }

        // Restoring the selection first rebinds the shared images. The flags are set after this
        // call, so the fill method chosen by SetSelectImage can lag until the next Update corrects
        // it.
        select = Tools.getI(data, 0);
        SetActive(select);

        int abilities_state = Tools.getI(data, 1);
        abilitys[0].build = Tools.getB(abilities_state, 0);
        abilitys[0].active = Tools.getB(abilities_state, 1);
        // Re-fires the start callback for abilities saved as active, so their game-side effects
        // are applied again after a load.
        if (abilitys[0].active && abilitys[0].click_listener != null)
            abilitys[0].click_listener(true);

        abilitys[1].build = Tools.getB(abilities_state, 2);
        abilitys[1].active = Tools.getB(abilities_state, 3);
        if (abilitys[1].active && abilitys[1].click_listener != null)
            abilitys[1].click_listener(true);

        abilitys[2].build = Tools.getB(abilities_state, 4);
        abilitys[2].active = Tools.getB(abilities_state, 5);
        if (abilitys[2].active && abilitys[2].click_listener != null)
            abilitys[2].click_listener(true);

        abilitys[3].build = Tools.getB(abilities_state, 6);
        abilitys[3].active = Tools.getB(abilities_state, 7);
        if (abilitys[3].active && abilitys[3].click_listener != null)
            abilitys[3].click_listener(true);

        abilitys[4].build = Tools.getB(abilities_state, 8);
        abilitys[4].active = Tools.getB(abilities_state, 9);
        if (abilitys[4].active && abilitys[4].click_listener != null)
            abilitys[4].click_listener(true);

        abilitys[5].build = Tools.getB(abilities_state, 10);
        abilitys[5].active = Tools.getB(abilities_state, 11);
        if (abilitys[5].active && abilitys[5].click_listener != null)
            abilitys[5].click_listener(true);

        abilitys[6].build = Tools.getB(abilities_state, 12);
        abilitys[6].active = Tools.getB(abilities_state, 13);
        if (abilitys[6].active && abilitys[6].click_listener != null)
            abilitys[6].click_listener(true);

        abilitys[7].build = Tools.getB(abilities_state, 14);
        abilitys[7].active = Tools.getB(abilities_state, 15);
        if (abilitys[7].active && abilitys[7].click_listener != null)
            abilitys[7].click_listener(true);

        // Timers are restored last and read with Tools.getF, matching the slots written above.
        abilitys[0].timer_duration = Tools.getF(data, 2);
        abilitys[0].timer_build = Tools.getF(data, 3);

        abilitys[1].timer_duration = Tools.getF(data, 4);
        abilitys[1].timer_build = Tools.getF(data, 5);

        abilitys[2].timer_duration = Tools.getF(data, 6);
        abilitys[2].timer_build = Tools.getF(data, 7);

        abilitys[3].timer_duration = Tools.getF(data, 8);
        abilitys[3].timer_build = Tools.getF(data, 9);

        abilitys[4].timer_duration = Tools.getF(data, 10);
        abilitys[4].timer_build = Tools.getF(data, 11);

        abilitys[5].timer_duration = Tools.getF(data, 12);
        abilitys[5].timer_build = Tools.getF(data, 13);

        abilitys[6].timer_duration = Tools.getF(data, 14);
        abilitys[6].timer_build = Tools.getF(data, 15);

        abilitys[7].timer_duration = Tools.getF(data, 16);
        abilitys[7].timer_build = Tools.getF(data, 17);

        // A null return marks the load path, as opposed to the packed array returned on save.
        return null;
    }

    /// <summary>
    /// Clears the static ability flags on the COMPANY 1 bear classes. Those flags live outside any
    /// manager instance, so they survive until this is called.
    /// </summary>
    public static void Reset()
    {
        BearC1Mace.ability_bears_damage = false;
        BearC1Mace.ability_personal_damage = false;

        BearC1Chinese.ability_bomb = false;
        BearC1Chinese.ability_garlic = false;

        BearC1Gun.ability_rabbit_bomb = false;
        BearC1Gun.ability_rabbit_holy = false;
    }

    /// <summary>
    /// Sets up COMPANY 1: icon and disabled sprites for the four bear buttons, their availability
    /// predicates, and the eight abilities with their start/stop callbacks, access checks and
    /// early-end checks.
    /// </summary>
    private void C1()
    {
        // The neutral and block sprite arrays are indexed by a fixed number per bear button, and
        // the same index is used for each button's disabled sprite.
        image_bears_abilities_0.sprite = sprites_abilities.neutral[1];
        image_bears_abilities_1.sprite = sprites_abilities.neutral[2];
        image_bears_abilities_2.sprite = sprites_abilities.neutral[5];
        image_bears_abilities_3.sprite = sprites_abilities.neutral[7];

	    var sprite_state_0 = button_bears_abilities_0.spriteState;
        sprite_state_0.disabledSprite = sprites_abilities.block[1];
        button_bears_abilities_0.spriteState = sprite_state_0;

        var sprite_state_1 = button_bears_abilities_1.spriteState;
        sprite_state_1.disabledSprite = sprites_abilities.block[2];
        button_bears_abilities_1.spriteState = sprite_state_1;

        var sprite_state_2 = button_bears_abilities_2.spriteState;
        sprite_state_2.disabledSprite = sprites_abilities.block[5];
        button_bears_abilities_2.spriteState = sprite_state_2;

        var sprite_state_3 = button_bears_abilities_3.spriteState;
        sprite_state_3.disabledSprite = sprites_abilities.block[7];
        button_bears_abilities_3.spriteState = sprite_state_3;

	    // A bear button is available while its class has at least one character.
	    accessibility_abilities_bear_0 = () => 
        {
            return BearC1Mace.characters.Count > 0;
        };
        
        accessibility_abilities_bear_1 = () =>
        {
            // Refreshes the class's battle status before the count is read, so the ability access
            // checks read fresh state on this frame.
            BearC1Chinese.UpdateBattleStatus();
            return BearC1Chinese.characters.Count > 0;
        };

        accessibility_abilities_bear_2 = () =>
        {
            BearC1Gun.UpdateBattleStatus();
            return BearC1Gun.characters.Count > 0;
        };

        accessibility_abilities_bear_3 = () =>
        {
            return BearC1Magus.characters.Count > 0;
        };
        
        // Group 0, ability 1: the callback plays a sound only on start and mirrors the running
        // state into BearC1Mace.ability_bears_damage.
        abilitys[0] = new Ability(BearC1Mace.settings.abilitys[0], "0_1", abilities_0[2], abilities_0[3], (bool is_start) =>
        {
            if (is_start)
                SoundManager.PlaySound(level_manager.game_ui.audio_source_sound, level_manager.clipAbilityMace1);

            BearC1Mace.ability_bears_damage = is_start;
        }, () =>
        {
            if (BearC1Mace.characters.Count <= 0)
                return false;

            // Sums the characters of the other listed classes; this access check requires at least
            // one of them alongside a Mace character.
            var count_other_characters = BearC1Archer.characters.Count + BearC1Box.characters.Count + BearC1Chinese.characters.Count + BearC1Magus.characters.Count + BearC1Shield.characters.Count + BearC1Gun.characters.Count + BearC1Fly.characters.Count;

            if (count_other_characters <= 0)
                return false;

            return true;

        }, () => 
        {
            // The end check returns true once no Mace characters remain, which makes
            // Ability.Update finish the active phase at once.
            if (BearC1Mace.characters.Count <= 0)
                return true;

            return false;
        });

        // Group 0, ability 2: it toggles ability_personal_damage and is available only when the
        // level's first bear exists and its controller reports settings index 1 and IN_BATTLE.
        abilitys[1] = new Ability(BearC1Mace.settings.abilitys[1], "0_2", abilities_0[4], abilities_0[5], (bool is_start) =>
        {
            if (is_start)
                SoundManager.PlaySound(level_manager.game_ui.audio_source_sound, level_manager.clipAbilityMace2);

            BearC1Mace.ability_personal_damage = is_start;
        }, () =>
        {
            if (BearC1Mace.characters.Count <= 0)
                return false;

            // FirstBear is checked for null before GetComponent is called on it.
            if (level_manager.FirstBear == null)
                return false;

            var controller_1 = level_manager.FirstBear.GetComponent<CharacterController>();

            if (controller_1.Settings.index != 1 || !controller_1.IN_BATTLE)
                return false;

            return true;
        }, () =>
        {
           if (BearC1Mace.characters.Count == 0)
                return true;

            return false;
        });

        // Group 1, ability 1: it sets BearC1Chinese.ability_bomb while running and needs
        // characters plus the fighting flag.
        abilitys[2] = new Ability(BearC1Chinese.settings.abilitys[0], "1_1", abilities_1[2], abilities_1[3], (bool is_start) =>
        {
            BearC1Chinese.ability_bomb = is_start;
        }, () =>
        {

            // The two Chinese abilities exclude each other: each is unavailable while the other's
            // flag is set. Gun abilities 4 and 5 follow the same pattern.
            if (BearC1Chinese.ability_garlic)
                return false;

            if (BearC1Chinese.characters.Count <= 0 || !BearC1Chinese.fighting)
                return false;

            return true;
        }, () =>
        {
            if (BearC1Chinese.characters.Count == 0)
                return true;

            return false;
        });

        abilitys[3] = new Ability(BearC1Chinese.settings.abilitys[1], "1_2", abilities_1[4], abilities_1[5], (bool is_start) =>
        {
            BearC1Chinese.ability_garlic = is_start;
        }, () =>
        {
            if (BearC1Chinese.ability_bomb)
                return false;

            if (BearC1Chinese.characters.Count <= 0 || !BearC1Chinese.fighting)
                return false;

            return true;
        }, () =>
        {
            if (BearC1Chinese.characters.Count == 0)
                return true;

            return false;
        });

        // Group 2, ability 1: it mirrors its running state into BearC1Gun.ability_rabbit_bomb.
        abilitys[4] = new Ability(BearC1Gun.settings.abilitys[0], "2_1", abilities_2[2], abilities_2[3], (bool is_start) =>
        {
            BearC1Gun.ability_rabbit_bomb = is_start;
        }, () =>
        {
            if (BearC1Gun.ability_rabbit_holy)
                return false;

            if (BearC1Gun.characters.Count <= 0 || !BearC1Gun.fighting)
                return false;

            return true;
        }, () =>
        {
            if (BearC1Gun.characters.Count == 0)
                return true;

            return false;
        });

        // The extra duration is read once at construction; later changes to the static value are
        // not seen by this ability.
        abilitys[4].AdditionalDuration = BearC1Gun.ability_rabbit_bomb_duration;

        abilitys[5] = new Ability(BearC1Gun.settings.abilitys[1], "2_2", abilities_2[4], abilities_2[5], (bool is_start) =>
        {
            BearC1Gun.ability_rabbit_holy = is_start;
        }, () =>
        {
            if (BearC1Gun.ability_rabbit_bomb)
                return false;

            if (BearC1Gun.characters.Count <= 0 || !BearC1Gun.fighting)
                return false;

            return true;
        }, () =>
        {
            if (BearC1Gun.characters.Count == 0)
                return true;

            return false;
        });

        abilitys[5].AdditionalDuration = BearC1Gun.ability_rabbit_holy_attack_duration;

        // Magus abilities send message strings to every Magus character: the suffix "1" on start
        // and "0" on stop.
        abilitys[6] = new Ability(BearC1Magus.settings.abilitys[0], "3_1", abilities_3[2], abilities_3[3], (bool is_start) =>
        {
            foreach (var character in BearC1Magus.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "s1" : "s0");
            }

        }, () =>
        {
            if (BearC1Magus.characters.Count <= 0)
                return false;

            // Beyond having characters, availability depends on BearC1Magus.CanAttack (ability 7
            // uses CanHeal).
            if (!BearC1Magus.CanAttack())
                return false;

            return true;
        }, () =>
        {
            if (BearC1Magus.characters.Count == 0)
                return true;

            return false;
        });

        abilitys[6].AdditionalDuration = BearC1Magus.value_upgrade_sunrise_duration;

        abilitys[7] = new Ability(BearC1Magus.settings.abilitys[1], "3_2", abilities_3[4], abilities_3[5], (bool is_start) =>
        {
            foreach (var character in BearC1Magus.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "t1" : "t0");
            }

        }, () =>
        {
            if (BearC1Magus.characters.Count <= 0)
                return false;

            if (!BearC1Magus.CanHeal())
                return false;

            return true;
        }, () =>
        {
            if (BearC1Magus.characters.Count == 0)
                return true;

            return false;
        });

        abilitys[7].AdditionalDuration = BearC1Magus.value_upgrade_treats_duration;
	}

    /// <summary>
    /// Sets up COMPANY 2 with the same structure as C1. Its abilities mostly act by sending
    /// messages to characters rather than by setting static flags.
    /// </summary>
    private void C2()
    {
        // The sprite index order differs from C1, so each bear button's slot in the neutral/block
        // arrays is specific to the company.
        image_bears_abilities_0.sprite = sprites_abilities.neutral[2];
        image_bears_abilities_1.sprite = sprites_abilities.neutral[1];
        image_bears_abilities_2.sprite = sprites_abilities.neutral[0];
        image_bears_abilities_3.sprite = sprites_abilities.neutral[5];

        var sprite_state_0 = button_bears_abilities_0.spriteState;
        sprite_state_0.disabledSprite = sprites_abilities.block[2];
        button_bears_abilities_0.spriteState = sprite_state_0;

        var sprite_state_1 = button_bears_abilities_1.spriteState;
        sprite_state_1.disabledSprite = sprites_abilities.block[1];
        button_bears_abilities_1.spriteState = sprite_state_1;

        var sprite_state_2 = button_bears_abilities_2.spriteState;
        sprite_state_2.disabledSprite = sprites_abilities.block[0];
        button_bears_abilities_2.spriteState = sprite_state_2;

        var sprite_state_3 = button_bears_abilities_3.spriteState;
        sprite_state_3.disabledSprite = sprites_abilities.block[5];
        button_bears_abilities_3.spriteState = sprite_state_3;

        // Three of these predicates refresh battle status before counting; the Box predicate reads
        // the count directly.
        accessibility_abilities_bear_0 = () =>
        {
            BearC2Captain.UpdateBattleStatus();
            return BearC2Captain.characters.Count > 0;
        };

        accessibility_abilities_bear_1 = () =>
        {
            BearC2Pitcher.UpdateBattleStatus();
            return BearC2Pitcher.characters.Count > 0;
        };

        accessibility_abilities_bear_2 = () =>
        {
            return BearC2Box.characters.Count > 0;
        };

        accessibility_abilities_bear_3 = () =>
        {
            BearC2Engineer.UpdateBattleStatus();
            return BearC2Engineer.characters.Count > 0;
        };

        // Both Captain abilities are gated on the same ability_available flag and message all
        // Captain characters on start and stop.
        abilitys[0] = new Ability(BearC2Captain.settings.abilitys[0], "0_1", abilities_0[2], abilities_0[3], (bool is_start) =>
        {
            foreach (var character in BearC2Captain.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "a1" : "a0");
            }
        }, () => {

            if (BearC2Captain.characters.Count > 0 && BearC2Captain.ability_available)
                return true;

            return false;

        }, () => 
        {
            if (BearC2Captain.characters.Count <= 0)
                return true;

            return false;
        });

        abilitys[1] = new Ability(BearC2Captain.settings.abilitys[1], "0_2", abilities_0[4], abilities_0[5], (bool is_start) =>
        {
            foreach (var character in BearC2Captain.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "b1" : "b0");
            }
        }, () => {

            if (BearC2Captain.characters.Count > 0 && BearC2Captain.ability_available)
                return true;

            return false;

        }, () =>
        {
            if (BearC2Captain.characters.Count == 0)
                return true;

            return false;
        });

        // The Pitcher abilities require characters and the class's fighting flag.
        abilitys[2] = new Ability(BearC2Pitcher.settings.abilitys[0], "1_1", abilities_1[2], abilities_1[3], (bool is_start) =>
        {
            foreach (var character in BearC2Pitcher.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "m1" : "m0");
            }
        }, () =>
        {
            if (BearC2Pitcher.characters.Count > 0 && BearC2Pitcher.fighting)
                return true;

            return false;

        }, () =>
        {
            if (BearC2Pitcher.characters.Count <= 0)
                return true;

            return false;
        });

        abilitys[3] = new Ability(BearC2Pitcher.settings.abilitys[1], "1_2", abilities_1[4], abilities_1[5], (bool is_start) =>
        {
            foreach (var character in BearC2Pitcher.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "g1" : "g0");
            }
        }, () =>
        {
            if (BearC2Pitcher.characters.Count > 0 && BearC2Pitcher.fighting)
                return true;

            return false;

        }, () =>
        {
            if (BearC2Pitcher.characters.Count == 0)
                return true;

            return false;
        });

        // Box ability 1 messages only the first Box character, and only on start; nothing is sent
        // when it ends.
        abilitys[4] = new Ability(BearC2Box.settings.abilitys[0], "2_1", abilities_2[2], abilities_2[3], (bool is_start) =>
        {
            if (is_start)
            {
                var character_controller = BearC2Box.GetFirst();

                if (character_controller != null)
                    character_controller.CommandListener(CharacterController.COMMAND.MSG, "wave");
            }

        }, () => {

            if (BearC2Box.characters.Count > 0)
                return true;

            return false;

        }, () =>
        {
            if (BearC2Box.characters.Count <= 0)
                return true;

            return false;
        });

        // The callback does not test is_start, so the message is sent both when the ability starts
        // and when it ends.
        abilitys[5] = new Ability(BearC2Box.settings.abilitys[1], "2_2", abilities_2[4], abilities_2[5], (bool is_start) =>
        {
            var character_controller = BearC2Box.GetFirst();

            if (character_controller != null)
                character_controller.CommandListener(CharacterController.COMMAND.MSG, "push");

        }, () =>
        {

            // Availability depends on BearC2Box.IsCanAttack alone, with no character count check.
            return BearC2Box.IsCanAttack;

        }, () =>
        {
            if (BearC2Box.characters.Count == 0)
                return true;

            return false;
        });

        // Engineer abilities are gated separately by can_attack and can_treat.
        abilitys[6] = new Ability(BearC2Engineer.settings.abilitys[0], "3_1", abilities_3[2], abilities_3[3], (bool is_start) =>
        {
            foreach (var character in BearC2Engineer.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "s1" : "s0");
            }
        }, () => {

            if (BearC2Engineer.characters.Count > 0 && BearC2Engineer.can_attack)
                return true;

            return false;

        }, () =>
        {
            if (BearC2Engineer.characters.Count <= 0)
                return true;

            return false;
        });

        abilitys[7] = new Ability(BearC2Engineer.settings.abilitys[1], "3_2", abilities_3[4], abilities_3[5], (bool is_start) =>
        {
            foreach (var character in BearC2Engineer.characters)
            {
                character.CommandListener(CharacterController.COMMAND.MSG, is_start ? "t1" : "t0");
            }
        }, () => {

            if (BearC2Engineer.characters.Count > 0 && BearC2Engineer.can_treat)
                return true;

            return false;

        }, () =>
        {
            if (BearC2Engineer.characters.Count == 0)
                return true;

            return false;
        });

        // Only the last Engineer ability gets an extra duration; the other C2 abilities keep
        // additional_duration at 0.
        abilitys[7].AdditionalDuration = BearC2Engineer.value_upgrade_treats_duration;
    }

    /// <summary>
    /// One timed ability cycling through three phases. Idle means neither flag is set; active runs
    /// for duration plus the extra time; build is the cooldown; then it returns to idle.
    /// </summary>
    public class Ability
    {
        /// <summary>
        /// Called with true on start and false when the active phase ends. State also calls it with
        /// true after a load.
        /// </summary>
        public System.Action<bool> click_listener;
        /// <summary>
        /// Game-specific condition combined with level, mana and cooldown to compute
        /// `accessibility`. It is invoked without a null check.
        /// </summary>
        private Func<bool> check_access;
        /// <summary>
        /// Optional early-end condition, checked only while active; when it returns true the
        /// duration timer jumps to the end.
        /// </summary>
        private Func<bool> proceed;

        /// <summary>
        /// timer_duration counts seconds spent active; timer_build counts seconds of cooldown, up
        /// to ability_settings.cooldown.
        /// </summary>
        public float timer_build, timer_duration;
        /// <summary>
        /// `build` marks cooldown, `active` the running phase, and `accessibility` is recomputed
        /// each Update.
        /// </summary>
        public bool build, active, accessibility;

        /// <summary>
        /// Seconds added to ability_settings.duration; kept at zero or above by the
        /// AdditionalDuration setter.
        /// </summary>
        private float additional_duration = 0f;

        public readonly AbilitySettings ability_settings;

        /// <summary>
        /// image_bar is this ability's own cooldown bar in the group panel; image_select is the
        /// shared left/right image while this ability is bound, otherwise null.
        /// </summary>
        private Image image_bar, image_select;
        private LevelManager level_manager;

        public Sprite sprite_active, sprite_inactive;

        /// <summary>
        /// The index must be one of the eight "group_slot" keys, because image_bar is dereferenced
        /// right after the switch.
        /// </summary>
        public Ability(AbilitySettings ability_settings, string index, Sprite sprite_active, Sprite sprite_inactive, System.Action<bool> ability_listener, Func<bool> accessibility, Func<bool> proceed)
        {
            this.ability_settings = ability_settings;

            // Looked up by object name; it is used only to read Mana when deciding fill and
            // availability.
            level_manager = GameObject.Find("Level").GetComponent<LevelManager>();

            var group_ability = GameObject.Find("GameUI/bear_abilities/GroupAbility").transform;

            // Each key writes the price label and selects the bar image under bear_g/ability_n;
            // for example, "2_1" uses bear_2/ability_1.
            switch(index)
            {
                case "0_1":
                {
                    group_ability.Find("bear_0/ability_1/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_0/ability_1").GetComponent<Image>();
                    break;
                }
                case "0_2":
                {
                    group_ability.Find("bear_0/ability_2/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_0/ability_2").GetComponent<Image>();
                    break;
                }
                case "1_1":
                {
                    group_ability.Find("bear_1/ability_1/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_1/ability_1").GetComponent<Image>();
                    break;
                }
                case "1_2":
                {
                    group_ability.Find("bear_1/ability_2/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_1/ability_2").GetComponent<Image>();
                    break;
                }
                case "2_1":
                {
                    group_ability.Find("bear_2/ability_1/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_2/ability_1").GetComponent<Image>();
                    break;
                }
                case "2_2":
                {
                    group_ability.Find("bear_2/ability_2/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_2/ability_2").GetComponent<Image>();
                    break;
                }
                case "3_1":
                {
                    group_ability.Find("bear_3/ability_1/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_3/ability_1").GetComponent<Image>();
                    break;
                }
                case "3_2":
                {
                    group_ability.Find("bear_3/ability_2/price").GetComponent<Text>().text = ability_settings.price.ToString();
                    image_bar = group_ability.Find("bear_3/ability_2").GetComponent<Image>();
                    break;
                }
            }

            // The three delegates are stored as given; only accessibility is later called without
            // a null check.
            check_access = accessibility;
            this.proceed = proceed;

            this.click_listener = ability_listener;

            build = false;
            active = false;

            // A full bar marks the ability as ready; during cooldown Update drives the fill from 0
            // back up to 1.
            image_bar.fillAmount = 1f;
            image_bar.sprite = sprite_inactive;

            this.sprite_active = sprite_active;
            this.sprite_inactive = sprite_inactive;
        }

        /// <summary>
        /// Write-only. Zero or negative values store 0, so a value of -3 gives no extra time.
        /// </summary>
        public float AdditionalDuration 
        {
            set 
            {
                if (value > 0f)
                {
                    additional_duration = value;
                }
                else
                    additional_duration = 0f;
            }
        }

        /// <summary>
        /// Returns 0 while active or cooling down, so callers see a price only when a start would
        /// actually run.
        /// </summary>
        public int Cost
        {
            get
            {
                if (!build && !active)
                    return ability_settings.price;

                return 0;
            }
        }

        /// <summary>
        /// Advances the current phase, updates the images, then recomputes `accessibility` whatever
        /// the phase.
        /// </summary>
        public void Update()
        {
            if (active)
            {
                // Uses frame time, so the timer does not advance while Update is not called.
                timer_duration += Time.deltaTime;

                // An early end sets the timer to the full length, and the check below then
                // finishes the phase on the same frame.
                if (proceed != null && proceed())
                {
                    timer_duration = ability_settings.duration + additional_duration;
                }

                // Example: duration 5 and additional 2 give 7 s. Reaching it clamps the timer to
                // 7, switches to cooldown from 0 and fires the stop callback.
                if (timer_duration >= ability_settings.duration + additional_duration)
                {
                    timer_duration = ability_settings.duration + additional_duration;
                    active = false;
                    build = true;
                    timer_build = 0f;

                    if (click_listener != null)
                        click_listener(false);
                }

                if (image_select != null)
                {
                    if (image_select.fillMethod != Image.FillMethod.Vertical)
                    {
                        image_select.fillMethod = Image.FillMethod.Vertical;
                        image_select.fillOrigin = 1;
                    }
                
                    // The shared image empties upward over the active time: 3.5 s into a 7 s run
                    // gives 0.5.
                    image_select.fillAmount = timer_duration / (ability_settings.duration + additional_duration);
                }

            }
            else if (build)
            {
                // Cooldown counts up; nothing else sets it while `build` is true.
                timer_build += Time.deltaTime;

                // Clamping to the cooldown length leaves the factor below at exactly 1 on the
                // frame the ability becomes idle.
                if (timer_build >= ability_settings.cooldown)
                {
                    timer_build = ability_settings.cooldown;
                    build = false;
                }

                // Example: a cooldown of 10 s after 4 s gives factor 0.4, so the bar shows 0.4 and
                // the shared image 0.6 radially.
                var factor = timer_build / ability_settings.cooldown;

                image_bar.fillAmount = factor;

                if (image_select != null)
                {
                    if (image_select.fillMethod != Image.FillMethod.Radial360)
                    {
                        image_select.fillMethod = Image.FillMethod.Radial360;
                        image_select.fillOrigin = 0;
                    }

                    // The shared image shows the remaining cooldown as a shrinking radial sweep.
                    image_select.fillAmount = 1f - factor;
                }
            }
            else if (image_select != null)
            {
                // While idle, the shared image is fully covered when mana is short of the price
                // and cleared otherwise; it is written only on change.
                if (level_manager.Mana < ability_settings.price)
                {
                    if (image_select.fillAmount != 1f)
                        image_select.fillAmount = 1f;
                }
                else if (image_select.fillAmount != 0f)
                    image_select.fillAmount = 0f;
            }

            // Reset every frame, so availability is true only when all the nested conditions below
            // hold on this frame.
            accessibility = false;

            // The level gate, not in cooldown, enough mana and the game check are tested in that
            // order; the game check runs only when the others pass.
            if (AbilityAtLevel(ability_settings.level, LevelManager.LEVEL))
            {
                if (!build)
                {
                    if (level_manager.Mana >= ability_settings.price)
                    {
                        // This can also be true while the ability is active, since only `build` is
                        // excluded.
                        if (check_access())
                            accessibility = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the level flag word at index current_level - 1, so level 3 reads index 2. A level
        /// of 0 or below is never enabled.
        /// </summary>
        private bool AbilityAtLevel(int data, int current_level)
        {
            if (current_level > 0)
                return Tools.getB(data, (byte)(current_level - 1));

            return false;
        }

        /// <summary>
        /// Starts the ability from idle only; the call does nothing while it is active or cooling
        /// down. Both timers are cleared first.
        /// </summary>
        internal void SetActive()
        {
            if (!build && !active)
            {
                timer_duration = 0f;
                timer_build = 0f;

                // A zero-duration ability fires its start callback and goes straight to cooldown;
                // its stop callback is never called.
                if (ability_settings.duration == 0f)
                {
                    if (click_listener != null)
                        click_listener(true);

                    active = false;
                    build = true;
                }
                else {
                    // The flag is set before the callback, so code inside the callback sees the
                    // ability as active.
                    active = true;

                    if (click_listener != null)
                        click_listener(true);
                }
            }
        }

        /// <summary>
        /// Binds or unbinds (null) the shared image, and sets its fill method to match the phase:
        /// vertical for active, radial for cooldown, or vertical and empty for idle.
        /// </summary>
        public void SetSelectImage(Image image)
        {
            image_select = image;

            if (image_select != null)
            {
                // Fill amounts for the active and cooldown phases are left for the next Update to
                // set.
                if (active)
                {
                    image_select.fillMethod = Image.FillMethod.Vertical;
                    image_select.fillOrigin = 1;
                }
                else if (build)
                {
                    image_select.fillMethod = Image.FillMethod.Radial360;
                    image_select.fillOrigin = 0;
                }
                else
                {
                    // An idle ability starts with an empty overlay; Update then sets it from mana.
                    image_select.fillAmount = 0f;
                    image_select.fillMethod = Image.FillMethod.Vertical;
                    image_select.fillOrigin = 1;
                }
            }
        }

        /// <summary>
        /// Returns to idle without calling click_listener, so game-side effects that a running
        /// ability turned on are not switched off here.
        /// </summary>
        public void Restart()
        {
            build = false;
            active = false;

            timer_duration = 0f;
            timer_build = 0f;

            // A full bar marks the ability as ready again.
            image_bar.fillAmount = 1f;

            if (image_select != null)
            {
                if (image_select.fillMethod != Image.FillMethod.Radial360)
                {
                    image_select.fillMethod = Image.FillMethod.Radial360;
                    image_select.fillOrigin = 0;
                }

                // The shared image, when bound, is cleared and left in radial mode.
                image_select.fillAmount = 0f;
            }
        }
    }
}
