/*
 * Hosts the slot game on Android. OnCreate sets up in-app billing and interstitial ads, builds the
 * game, shows its view and starts it. Later resumes show an interstitial to trial players,
 * OnDestroy releases the store, and activity results go to the billing connection.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Microsoft.Xna.Framework;
using Wizard.GameScreens;

using RENNONEX.Core.Store;
using RENNONEX.Core.AdNetworks.AdMob;
using RENNONEX.Core.Logic;

namespace Egypt
{
    [Activity(Label = "Wizard's Fortune Slot"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme = "@style/Theme.Splash"
        , AlwaysRetainTaskState = true
        , LaunchMode = Android.Content.PM.LaunchMode.SingleTop
        , ScreenOrientation = ScreenOrientation.SensorLandscape
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class GameActivity : Microsoft.Xna.Framework.AndroidGameActivity
    {
        /// <summary>
        /// Set by StoreManager.Initialize in OnCreate; OnActivityResult needs it to be set.
        /// </summary>
        private Xamarin.InAppBilling.InAppBillingServiceConnection _serviceConnection;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Initialisieren des Billing Objektes
            _serviceConnection = StoreManager.Initialize(this);

            AdMobInterstitial.Initialize(this, "YOUR_ADMOB_AD_UNIT_ID");

            // The game has to exist before its View service can be fetched, and that view has to
            // be the content view before Run starts the loop.
            SlotmachineGame game = new SlotmachineGame();
            
            View gameView = (View)game.Services.GetService(typeof(View));
            this.SetContentView(gameView);

            game.Run();
        }
        protected override void OnResume()
        {
            base.OnResume();
            // firstRun skips the resume that directly follows OnCreate. After that, an ad is shown
            // only when the store is ready, the account is a trial, and no interstitial is already
            // up.
            if (!firstRun && StoreManager.Initialized && PlayerAccount.Instance.Trial && !AdMobInterstitial.IsActive)
            {
                AdMobInterstitial.ShowAd();
            }
            firstRun = false;
        }
        protected override void OnDestroy()
        {
            StoreManager.UnInitialize();

            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Purchase flows return through here, so the billing handler gets the result before
            // the base activity.
            _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        bool firstRun = true;
    }
}
