// Stand-in for the ad network SDK's interstitial ad: loading is immediate and it records how often it was
// shown. Nothing is displayed but a console line, so a shown ad is closed at once, as a user closes it. As
// on the device, the ad covers the activity it was made for: that activity pauses while it shows and
// resumes when it closes.
using System;
using Android.App;

namespace Ads
{
    /// <summary>
    /// A full-screen ad for one ad unit.
    /// </summary>
    public class InterstitialAd
    {
        private readonly Activity activity;

        public InterstitialAd(Activity activity, string adUnitId)
        {
            this.activity = activity;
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
            Console.WriteLine("Interstitial ad " + AdUnitId + " shown (" + Shows + ") and closed");
            activity?.PerformPause();
            Close();
        }

        public void Close()
        {
            if (IsShowing)
            {
                activity?.PerformResume();
                IsShowing = false;
                AdClosed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
