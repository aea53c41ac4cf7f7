using MelriLor.Advertising;
using MelriLor.Core;

// The game's banner control over the advertising service.
public class AdvertisingManager : Singleton<AdvertisingManager>
{
    public void ShowBanner(Banner.AdPosition a_position, Banner.AdSize a_size, string a_placementId)
    {
        Advertising.ShowBanner(a_position, a_size, a_placementId);
    }

    public void HideBanner()
    {
        Advertising.HideBanner();
    }
}
