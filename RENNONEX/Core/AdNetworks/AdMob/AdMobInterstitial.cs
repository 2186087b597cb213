using System;
using Android.App;
using Ads;

namespace RENNONEX.Core.AdNetworks.AdMob
{
    /// <summary>
    /// The interstitial ad: loaded ahead, shown on request, and the next one loaded once it is closed.
    /// </summary>
    public static class AdMobInterstitial
    {
        internal static InterstitialAd Interstitial { get; private set; }

        /// <summary>
        /// True while an ad is shown, until the user closes it.
        /// </summary>
        public static bool IsActive
        {
            get { return Interstitial != null && Interstitial.IsShowing; }
        }

        public static void Initialize(Activity activity, string adUnitId)
        {
            Interstitial = new InterstitialAd(activity, adUnitId);
            Interstitial.AdClosed += Interstitial_AdClosed;
            Interstitial.LoadAd();
        }

        /// <summary>
        /// Shows the ad if one is loaded.
        /// </summary>
        public static void ShowAd()
        {
            if (Interstitial != null && Interstitial.IsLoaded)
            {
                Interstitial.Show();
            }
        }

        private static void Interstitial_AdClosed(object sender, EventArgs e)
        {
            ((InterstitialAd)sender).LoadAd();
        }
    }
}
