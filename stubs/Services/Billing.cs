// Stands in for the platform billing service (Google Play In-app Billing) under MelriLor's StoreManager.
// It answers unpaid: a purchase fails and a restore finds nothing. Only a test may set Paid.
namespace MelriLor.Store
{
    using System;

    public static class BillingService
    {
        public static bool Paid = false;    // set by tests only

        public static bool Connect()
        {
            return true;
        }

        public static void Purchase(string sku, Action<string, string> succeeded, Action<string> failed)
        {
            if (!Paid)
            {
                failed("Payment declined");
                return;
            }
            succeeded("receipt:" + sku, Guid.NewGuid().ToString());
        }

        public static void Restore(Action<string[]> finished, Action<string> failed)
        {
            finished(new string[0]);
        }
    }
}
