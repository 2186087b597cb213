using System;
using Android.App;
using RENNONEX.Core.Logic;
using Xamarin.InAppBilling;

namespace RENNONEX.Core.Store
{
    /// <summary>
    /// The store: connects the billing service, sets the account's trial state from the products owned,
    /// and buys the full version.
    /// </summary>
    public static class StoreManager
    {
        private const string FullVersion = "fullversion";

        private static InAppBillingServiceConnection connection;

        public static bool Initialized { get; private set; }

        public static event EventHandler OnInitialized;

        public static event EventHandler<PurchasedEventArgs> OnPurchased;

        /// <summary>
        /// The activity gets the purchase results and hands them to the returned connection's handler.
        /// </summary>
        public static InAppBillingServiceConnection Initialize(Activity activity)
        {
            connection = new InAppBillingServiceConnection(activity);
            connection.Connect();
            connection.BillingHandler.OnProductPurchased += BillingHandler_OnProductPurchased;
            PlayerAccount.Instance.Trial = !connection.BillingHandler.GetPurchases().Contains(FullVersion);
            Initialized = true;
            OnInitialized?.Invoke(null, EventArgs.Empty);
            return connection;
        }

        public static void PurchaseFullVersion()
        {
            if (Initialized)
            {
                connection.BillingHandler.BuyProduct(FullVersion);
            }
        }

        public static void UnInitialize()
        {
            if (Initialized)
            {
                connection.Disconnect();
                connection = null;
                Initialized = false;
            }
        }

        private static void BillingHandler_OnProductPurchased(object sender, string productId)
        {
            if (productId == FullVersion)
            {
                PlayerAccount.Instance.Trial = false;
                OnPurchased?.Invoke(null, new PurchasedEventArgs());
            }
        }
    }

    /// <summary>
    /// A completed purchase.
    /// </summary>
    public class PurchasedEventArgs : EventArgs
    {
    }
}
