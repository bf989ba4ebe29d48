/*
 * Shows one bear's upgrades and lets the player buy or sell steps with the current campaign's
 * gold. SetBearUpgrades clears the old bars, stores the campaign and hands itself to a bear
 * class's static SetupUpgrade. That class calls SetDescription and CreateBar. Each bar reads and
 * writes its step only through delegates, and the gold lives in SettingsObject, so Buy and Sell
 * change both and then redraw every bar. ShowFtu chains the three panel tips, one after the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The upgrade screen of one bear: its description and one bar per upgrade,
// where a step is bought with the campaign's gold (or sold back).
public class UpgradeMenuManager
{
    /// <summary>
    /// The UI of one bar plus the delegates that reach its stored step.
    /// </summary>
    private class BarHandler
    {
        public GameObject bar;

        public int levels_mask;

        public int price;

        /// <summary>
        /// The step is never cached here. It is read fresh on every buy, sell and redraw.
        /// </summary>
        public Func<int> get_step;

        public Action<int> set_step;

        public Text text_steps;

        public Button button_buy;

        public Button button_sell;
    }

    /// <summary>
    /// Seconds each tip stays up before it starts to hide.
    /// </summary>
    private static readonly float tip_show_time = 3f;

    private RectTransform panel;

    private RectTransform bars;

    private GameObject prefab_bar;

    private AudioSource audio_source;

    private AudioClip clip_buy_sell;

    private Text text_description;

    private Text text_gold;

    private TipModul tip_gold;

    private TipModul tip_buy_sell;

    private TipModul tip_price;

    private List<BarHandler> list_bars;

    /// <summary>
    /// Chooses whose gold is read and written. It is set by SetBearUpgrades before any bar is
    /// created.
    /// </summary>
    private int campaign;

    public UpgradeMenuManager(RectTransform panel, GameObject prefab_bar, AudioSource audio_source, AudioClip clip_buy_sell)
    {
        this.panel = panel;
        this.prefab_bar = prefab_bar;
        this.audio_source = audio_source;
        this.clip_buy_sell = clip_buy_sell;
        this.list_bars = new List<BarHandler>();

        this.bars = panel.Find("bars") as RectTransform;
        this.text_description = panel.Find("description").GetComponent<Text>();
        this.text_gold = panel.Find("gold").GetComponent<Text>();

        this.tip_gold = panel.Find("ftu_modul_upgrade_gold").GetComponent<TipModul>();
        this.tip_buy_sell = panel.Find("ftu_modul_upgrade_buy_sell").GetComponent<TipModul>();
        this.tip_price = panel.Find("ftu_modul_upgrade_price").GetComponent<TipModul>();
    }

    // index: the character bar button (MainMenuController.CharacterBarHandler.Setup)
    public void SetBearUpgrades(int index, int campaign)
    {
        // The old bars go first, so bars from the last bear never mix with the new ones.
        this.Reset();

        this.campaign = campaign;

        switch (campaign)
        {
            case 1:
                // An index with no case leaves the panel empty: no bars and no description.
                switch (index)
                {
                    case 0: BearC1Box.SetupUpgrade(this); break;
                    case 1: BearC1Mace.SetupUpgrade(this); break;
                    case 2: BearC1Chinese.SetupUpgrade(this); break;
                    case 3: BearC1Archer.SetupUpgrade(this); break;
                    case 4: BearC1Gun.SetupUpgrade(this); break;
                    case 5: BearC1Magus.SetupUpgrade(this); break;
                    case 6: BearC1Shield.SetupUpgrade(this); break;
                    case 7: BearC1Fly.SetupUpgrade(this); break;
                }
                break;

            case 2:
                switch (index)
                {
                    case 0: BearC2Box.SetupUpgrade(this); break;
                    case 1: BearC2Pitcher.SetupUpgrade(this); break;
                    case 2: BearC2Captain.SetupUpgrade(this); break;
                    case 3: BearC2Sniper.SetupUpgrade(this); break;
                    case 4: BearC2Shield.SetupUpgrade(this); break;
                    case 5: BearC2Engineer.SetupUpgrade(this); break;
                    case 6: BearC2Plane.SetupUpgrade(this); break;
                    case 7: BearC2Katiusha.SetupUpgrade(this); break;
                    // In campaign 2, indexes 8 and 9 both use BearC2Gunner, through two different
                    // setup methods.
                    case 8: BearC2Gunner.SetupUpgrade(this); break;
                    case 9: BearC2Gunner.SetupUpgradeBase(this); break;
                }
                break;
        }

        // This fills the gold text; the bars were already drawn one by one in CreateBar.
        this.UpdateBars();
    }

    public void SetDescription(string text)
    {
        this.text_description.text = text;
    }

    // levels_mask: bit i set = completing level i+1 opens one more step; price: gold for one step
    public void CreateBar(int icon_index, string title, int levels_mask, int price, Func<int> get_step, Action<int> set_step)
    {
        GameObject bar = GameObject.Instantiate(this.prefab_bar);
        // The suffix is the bar's position in the list. The first bar after a Reset is
        // "upgrade_bar_0".
        bar.name = "upgrade_bar_" + this.list_bars.Count;
        // Passing false keeps the prefab's local layout instead of its world position.
        bar.transform.SetParent(this.bars, false);

        BarHandler bar_handler = new BarHandler();
        bar_handler.bar = bar;
        bar_handler.levels_mask = levels_mask;
        bar_handler.price = price;
        bar_handler.get_step = get_step;
        bar_handler.set_step = set_step;

        Sprite[] icons = bar.GetComponent<SpritesArray>().sprites;
        // icon_index must be a valid index into the bar prefab's sprite array.
        bar.transform.Find("icon").GetComponent<Image>().sprite = icons[icon_index];
        bar.transform.Find("title").GetComponent<Text>().text = title;
        bar.transform.Find("price").GetComponent<Text>().text = price.ToString();

        bar_handler.text_steps = bar.transform.Find("steps").GetComponent<Text>();
        bar_handler.button_buy = bar.transform.Find("buy").GetComponent<Button>();
        bar_handler.button_sell = bar.transform.Find("sell").GetComponent<Button>();

        // Each lambda captures its own bar_handler, so a button acts only on its own bar.
        bar_handler.button_buy.onClick.AddListener(() => { this.Buy(bar_handler); });
        bar_handler.button_sell.onClick.AddListener(() => { this.Sell(bar_handler); });

        this.list_bars.Add(bar_handler);

        // This uses this.campaign, so it depends on SetBearUpgrades having set the campaign before
        // dispatching.
        this.UpdateBar(bar_handler, SettingsObject.GetPlayerGold(this.campaign));
    }

    public void Reset()
    {
        foreach (BarHandler bar in this.list_bars)
        {
            GameObject.Destroy(bar.bar);
        }

        this.list_bars.Clear();

        this.text_description.text = "";
    }

    // The upgrade panel's tips one after the other: the gold, buy and sell, the price
    public void ShowFtu(Action on_done)
    {
        this.tip_gold.SetPlateText(UiLanguage.getText("ftu_menu_upgrade_gold"));
        this.tip_buy_sell.SetPlateText(UiLanguage.getText("ftu_menu_upgrade_buy_sell"));
        this.tip_price.SetPlateText(UiLanguage.getText("ftu_menu_upgrade_price"));

        // Each tip's hide callback starts the next tip. The order is gold, then buy and sell, then
        // price, and on_done runs after the last one hides.
        this.ShowTip(this.tip_gold, () =>
        {
            this.ShowTip(this.tip_buy_sell, () =>
            {
                this.ShowTip(this.tip_price, () =>
                {
                    if (on_done != null)
                    {
                        on_done();
                    }
                });
            });
        });
    }

    private void ShowTip(TipModul tip, Action on_hided)
    {
        tip.Show(0f, () =>
        {
            tip.Hide(tip_show_time, on_hided);
        });
    }

    private bool CanBuy(BarHandler bar, int step, int gold)
    {
        // Buying needs at least the price in gold (100 gold does buy a 100 step) and an open step
        // for the current completed level.
        return gold >= bar.price && Tools.AccessibilityAtLevel(bar.levels_mask, step, SettingsObject.CompletedLevel);
    }

    private void Buy(BarHandler bar)
    {
        int step = bar.get_step();
        int gold = SettingsObject.GetPlayerGold(this.campaign);

        // The checks are repeated here because gold and the step are read fresh, whatever state
        // the button was left in.
        if (!this.CanBuy(bar, step, gold))
        {
            return;
        }

        // The gold is taken before the step is raised; both are written straight away.
        SettingsObject.SetPlayerGold(this.campaign, gold - bar.price);
        bar.set_step(step + 1);

        SoundManager.PlaySound(this.audio_source, this.clip_buy_sell);

        this.UpdateBars();
    }

    private void Sell(BarHandler bar)
    {
        int step = bar.get_step();

        // Selling at step 0 does nothing, so a step can never go below zero.
        if (step <= 0)
        {
            return;
        }

        bar.set_step(step - 1);
        // The full price comes back, and no level check applies when selling.
        SettingsObject.SetPlayerGold(this.campaign, SettingsObject.GetPlayerGold(this.campaign) + bar.price);

        SoundManager.PlaySound(this.audio_source, this.clip_buy_sell);

        this.UpdateBars();
    }

    private void UpdateBars()
    {
        int gold = SettingsObject.GetPlayerGold(this.campaign);

        this.text_gold.text = gold.ToString();

        foreach (BarHandler bar in this.list_bars)
        {
            this.UpdateBar(bar, gold);
        }
    }

    private void UpdateBar(BarHandler bar, int gold)
    {
        int step = bar.get_step();

        // Shows "current/total", with the total worked out from the bar's level mask.
        bar.text_steps.text = step + "/" + Tools.GetLevelsCount(bar.levels_mask);
        bar.button_buy.interactable = this.CanBuy(bar, step, gold);
        // Sell is enabled whenever at least one step is bought.
        bar.button_sell.interactable = step > 0;
    }
}
