// Stand-in for the ad networks: no ad is shown, the call is logged. There is no rewarded video;
// MenuHandlerMainMenu.EarnVirtualItem stays its callback.
using UnityEngine;

public class AdNetworks : ALRORIOSingleton<AdNetworks>
{
    public void ShowInterstitial(){
        Debug.Log("AdNetworks: interstitial shown");
    }
}
