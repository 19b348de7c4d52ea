// Stand-in for the ad network: a banner that is shown or hidden, an interstitial counter and
// disabling all ads for ever (the premium upgrade). It prints a line where an ad would show.
using UnityEngine;

public class AdManager : MonoBehaviour
{
    private const int InterstitialInterval = 3;

    public static AdManager Instance { get; private set; }

    private bool mInitialized;
    private bool mDisabled;
    private bool mBannerWanted;
    private int mInterstitialCounter = InterstitialInterval;

    public bool IsBannerShowing { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
        mInitialized = true;
        UpdateBanner();
    }

    public void ShowBanner()
    {
        mBannerWanted = true;
        UpdateBanner();
    }

    public void HideBanner()
    {
        mBannerWanted = false;
        UpdateBanner();
    }

    public void DisableAllAdsForever()
    {
        mDisabled = true;
        UpdateBanner();
    }

    public void LowerInterstitialCounter()
    {
        --mInterstitialCounter;
    }

    // Shows an interstitial every few tries
    public void TryInterstitial()
    {
        if (!mInitialized || mDisabled || --mInterstitialCounter > 0)
            return;

        mInterstitialCounter = InterstitialInterval;
        Engine.Print("Ad: interstitial shown");
    }

    private void UpdateBanner()
    {
        bool show = mInitialized && !mDisabled && mBannerWanted;
        if (show != IsBannerShowing)
        {
            IsBannerShowing = show;
            Engine.Print(show ? "Ad: banner shown" : "Ad: banner hidden");
        }
    }
}
