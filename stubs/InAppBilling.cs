// Stand-in for the Xamarin.InAppBilling library (the store's billing service). It owns nothing and every
// purchase comes back unpaid (cancelled); only a test may make it answer paid.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Xamarin.InAppBilling
{
    /// <summary>
    /// The connection to the billing service; its handler exists while connected.
    /// </summary>
    public class InAppBillingServiceConnection
    {
        private readonly Activity activity;

        public InAppBillingServiceConnection(Activity activity)
        {
            this.activity = activity;
        }

        public InAppBillingHandler BillingHandler { get; private set; }

        public void Connect()
        {
            BillingHandler = new InAppBillingHandler(activity);
        }

        public void Disconnect()
        {
            BillingHandler = null;
        }
    }

    /// <summary>
    /// Asks for owned products and runs purchases; the purchase screen answers through the activity's
    /// OnActivityResult, which hands the result back to <see cref="HandleActivityResult"/>.
    /// </summary>
    public class InAppBillingHandler
    {
        private const int PurchaseRequestCode = 1001;

        /// <summary>
        /// Set only by a test: the purchase screen then answers paid.
        /// </summary>
        internal static bool AnswerPaid;

        private readonly Activity activity;
        private string pending;

        internal InAppBillingHandler(Activity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// Raised with the product id when a purchase completes.
        /// </summary>
        public event EventHandler<string> OnProductPurchased;

        public IList<string> GetPurchases()
        {
            return Array.Empty<string>();
        }

        public void BuyProduct(string productId)
        {
            pending = productId;
            activity.PerformActivityResult(PurchaseRequestCode, AnswerPaid ? Result.Ok : Result.Canceled, new Intent());
        }

        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != PurchaseRequestCode || pending == null)
            {
                return;
            }
            string product = pending;
            pending = null;
            if (resultCode == Result.Ok)
            {
                OnProductPurchased?.Invoke(this, product);
            }
        }
    }

    public class Resource
    {
        public class String
        {
            public static int library_name;
        }
    }
}
