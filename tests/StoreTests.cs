/*
 * Checks the premium upgrade through the cart popup: a cancelled purchase, a restore that finds
 * nothing, and an owned upgrade that hides the ads and the cart.
 */
using Soomla.Store;
using Xunit;

// The premium upgrade: the cart, buying, restoring
public class StoreTests : GameTest
{
    [Fact]
    public void BuyingIsCancelledAndTheGameStaysUnpaid()
    {
        Start();
        Do("ActionBar.OnClickCart");
        Assert.Contains("== UpgradePopup ==\nPremium Upgrade", Screen);

        Assert.Contains("Store: purchase of premium_upgrade cancelled", Do("UpgradePopup.OnClickBuy"));
        // This command can't be run from here, so the banner stays showing.
        Assert.Contains("Unknown command 'AdManager.DisableAllAdsForever'", Do("AdManager.DisableAllAdsForever"));

        Assert.Contains("[Cart]", Screen);
        Assert.True(Scene.Get<AdManager>().IsBannerShowing);
        Assert.False(Scene.Get<StoreManager>().IsBusy);
    }

    [Fact]
    public void RestoreFindsNothingAndSaysSo()
    {
        Start();
        Do("ActionBar.OnClickCart", "UpgradePopup.OnClickRestore");

        // The same message appears even when nothing was owned.
        Assert.Contains("Restoration\nAny previous purchase has been restored.\n[OK]", Screen);
        Assert.Contains("[Cart]", Screen);
        Assert.True(Scene.Get<AdManager>().IsBannerShowing);
    }

    [Fact]
    public void AnOwnedUpgradeBanishesTheAdsAndTheCart()
    {
        Start();
        // Giving the upgrade directly through the store inventory makes the restore find an owned
        // item.
        StoreInventory.GiveItem(StoreManager.ProductIdPremiumUpgrade, 1);

        Assert.Contains("Ad: banner hidden", Do("ActionBar.OnClickCart", "UpgradePopup.OnClickRestore"));

        Assert.DoesNotContain("[Cart]", Screen);
        Assert.DoesNotContain("Premium Upgrade", Screen);
        Assert.False(Scene.Get<AdManager>().IsBannerShowing);
        // After the upgrade, moving between screens produces no further ad output.
        Assert.DoesNotContain("Ad:", Do("MainMenu.OnClickSinglePlayer", "back", "ActionBar.OnClickStatistics", "back"));
    }
}
