// Stands in for the platform billing service (Google Play In-app Billing) under MelriLor's StoreManager.
// It answers unpaid: a purchase fails and a restore finds nothing. Only a test may set Paid.
// It reports the prices of the SKUs from its price list, Services/billing_prices.csv beside the program.
namespace MelriLor.Store
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public static class BillingService
    {
        public static bool Paid = false;    // set by tests only

        public static bool Connect()
        {
            return true;
        }

        // The price list, a row a SKU: sku, price, localised price text, currency code.
        private static readonly Dictionary<string, string[]> Prices = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Services", "billing_prices.csv"))
            .Skip(1).Select(line => line.Split(',')).ToDictionary(fields => fields[0]);

        // The price of a SKU; null for a SKU the store doesn't sell.
        public static (decimal price, string localisedPrice, string currencyCode)? GetPrice(string sku)
        {
            string[] row;
            if (!Prices.TryGetValue(sku, out row)) return null;
            return (decimal.Parse(row[1], CultureInfo.InvariantCulture), row[2], row[3]);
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
