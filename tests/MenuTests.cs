using UnityEngine;
using Xunit;

public class MenuTests : Game
{
    [Fact]
    public void J1_the_menu_opens_with_the_settings_loaded()
    {
        Wait(3f);
        Assert.NotNull(SettingsObject.campaign_settings_1);
        Assert.NotNull(GameObject.Find("MenuGUI").GetComponent<MainMenuController>());
        Assert.True(Find("MenuGUI/play/Button").GetComponent<UnityEngine.UI.Button>().interactable);
    }
}
