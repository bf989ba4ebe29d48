// Stand-in for the ad service: the game's interstitial ad at the end of a battle is not shown; it prints that an ad would show.
using System;

public class AdvertisementController
{
    public AdvertisementController()
    {
    }

    public void Show()
    {
        Console.WriteLine("[ads] an interstitial ad would show here");
    }
}
