/*
 * Tests the player account and the store: saving and loading totals, logging in against a local
 * GameServer.Server or a port where nothing listens, buying the full version through
 * InAppBillingHandler, the win-share check and interstitial ad counting. PlayerAccount.Instance,
 * StoreManager, AdMobInterstitial and InAppBillingHandler.AnswerPaid are static and shared with
 * other tests, so the purchase test puts back everything it changes in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using RENNONEX.Core.AdNetworks.AdMob;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Store;
using Xamarin.InAppBilling;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs test classes of one collection one after another, so the static singletons
    /// touched here are never used by two "Game" tests at once.
    /// </summary>
    [Collection("Game")]
    public class AccountStoreTests
    {
        /// <summary>
        /// Hands purchase results to the billing handler, as the game's activity does.
        /// </summary>
        private class StoreActivity : Activity
        {
            /// <summary>
            /// Set by the test from the value StoreManager.Initialize returns; OnActivityResult
            /// dereferences it, so a result arriving before it is set would throw.
            /// </summary>
            internal InAppBillingServiceConnection Connection;

            /// <summary>
            /// Forwards every result without filtering; HandleActivityResult itself ignores a
            /// request code other than its purchase code and a result with no product pending.
            /// </summary>
            protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                Connection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused loopback port; stopping the
        /// listener at once leaves the port free for a GameServer.Server, or unanswered in the
        /// failed-login test.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The URL ends with a slash, matching the prefix GameServer.Server registers.
        /// </summary>
        private static PlayerAccount Account(int port)
        {
            return new PlayerAccount { ServerUrl = "http://127.0.0.1:" + port + "/" };
        }

        [Fact]
        public void SavedAccountLoadsBack()
        {
            // The expected tuple uses 5000L and 4321L because Assert.Equal needs both tuples to
            // have the same element types, and TotalBet and TotalWin are compared as long.
            PlayerAccount saved = new PlayerAccount { Punktekonto = 1234, TotalBet = 5000, TotalWin = 4321 };
            saved.SaveToIsolatedStorage();
            PlayerAccount loaded = new PlayerAccount();
            loaded.LoadFromIsolatedStorage();
            Assert.Equal((1234, 5000L, 4321L), (loaded.Punktekonto, loaded.TotalBet, loaded.TotalWin));
        }

        [Fact]
        public void FailedLoginMakesOnlyTrialAccountNeedInternet()
        {
            // Nothing listens on the fresh port, so this login fails; the account stays Enabled,
            // and InternetIsNeeded holds only while Trial is true.
            PlayerAccount account = Account(FreePort());
            account.Net_Login();
            Assert.True(account.InternetIsNeeded);
            Assert.True(account.Enabled);
            account.Trial = false;
            Assert.False(account.InternetIsNeeded);
        }

        [Fact]
        public void CreditsReachServerAndLoginReadsThemBack()
        {
            int port = FreePort();
            using (new GameServer.Server(port))
            {
                PlayerAccount account = Account(port);
                account.Net_Login();
                account.Punktekonto = 700;
                account.TotalBet = 90;
                // The server keeps the posted credits body per id; zeroing both fields before the
                // next login shows that 700 and 90 come back from the server and not from memory.
                account.Net_UpdateCredits();
                account.Punktekonto = 0;
                account.TotalBet = 0;
                account.Net_Login();
                Assert.Equal((700, 90L), (account.Punktekonto, account.TotalBet));
                Assert.False(account.InternetIsNeeded);

                // A second, fresh account logs in and reads 0, so the kept credits are per
                // account, not shared.
                PlayerAccount other = Account(port);
                other.Net_Login();
                Assert.Equal(0, other.Punktekonto);
            }
        }

        [Fact]
        public void PurchaseCompletesOnlyWhenBillingAnswersPaid()
        {
            int initialized = 0, purchased = 0;
            StoreActivity activity = new StoreActivity();
            // Kept in variables so the finally block can detach exactly these handlers from the
            // static events.
            System.EventHandler onInitialized = (s, e) => initialized++;
            System.EventHandler<PurchasedEventArgs> onPurchased = (s, e) => purchased++;
            StoreManager.OnInitialized += onInitialized;
            StoreManager.OnPurchased += onPurchased;
            try
            {
                activity.Connection = StoreManager.Initialize(activity);
                Assert.True(StoreManager.Initialized);
                Assert.Equal(1, initialized);
                Assert.True(PlayerAccount.Instance.Trial);

                // AnswerPaid is false by default, so the purchase answers Canceled: no OnPurchased
                // and the account stays a trial.
                StoreManager.PurchaseFullVersion();
                Assert.Equal(0, purchased);
                Assert.True(PlayerAccount.Instance.Trial);

                // Now the purchase answers Ok, the handler raises OnProductPurchased, and
                // StoreManager raises OnPurchased once and clears Trial.
                InAppBillingHandler.AnswerPaid = true;
                StoreManager.PurchaseFullVersion();
                Assert.Equal(1, purchased);
                Assert.False(PlayerAccount.Instance.Trial);
            }
            finally
            {
                // Restores the shared state for later tests in the collection, after which
                // StoreManager must report itself uninitialized.
                InAppBillingHandler.AnswerPaid = false;
                StoreManager.OnInitialized -= onInitialized;
                StoreManager.OnPurchased -= onPurchased;
                StoreManager.UnInitialize();
                PlayerAccount.Instance.Trial = true;
            }
            Assert.False(StoreManager.Initialized);
        }

        [Fact]
        public void RtpHoldsUpToTargetShareOfBets()
        {
            // Pins the boundary: 950 won of 1000 bet passes, 951 fails.
            PlayerAccount account = new PlayerAccount { TotalBet = 1000, TotalWin = 950 };
            Assert.True(account.WinsWithinTarget);
            account.TotalWin = 951;
            Assert.False(account.WinsWithinTarget);
        }

        [Fact]
        public void EachAdShownLoadsTheNext()
        {
            // Initialized with no activity; two shows count 2 and leave no ad active.
            AdMobInterstitial.Initialize(null, "unit");
            AdMobInterstitial.ShowAd();
            AdMobInterstitial.ShowAd();
            Assert.Equal(2, AdMobInterstitial.Interstitial.Shows);
            Assert.False(AdMobInterstitial.IsActive);
        }
    }
}
