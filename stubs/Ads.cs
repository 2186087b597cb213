// Stand-in for the ad network SDK's interstitial ad: loading is immediate and it records how often it was
// shown. Nothing is displayed, so a shown ad is closed at once, as a user closes it.
using System;

namespace Ads
{
    /// <summary>
    /// A full-screen ad for one ad unit.
    /// </summary>
    public class InterstitialAd
    {
        public InterstitialAd(string adUnitId)
        {
            AdUnitId = adUnitId;
        }

        public string AdUnitId { get; private set; }

        public bool IsLoaded { get; private set; }

        public bool IsShowing { get; private set; }

        public int Shows { get; private set; }

        public event EventHandler AdClosed;

        public void LoadAd()
        {
            IsLoaded = true;
        }

        /// <summary>
        /// Shows the loaded ad; an ad is shown once and must be loaded again.
        /// </summary>
        public void Show()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            IsShowing = true;
            Shows++;
            Close();
        }

        public void Close()
        {
            if (IsShowing)
            {
                IsShowing = false;
                AdClosed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
