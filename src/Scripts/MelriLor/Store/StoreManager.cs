namespace MelriLor.Store
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using MelriLor.Core;

    // The in-app store: the catalogue (shipped in Resources/store_catalogue.json) and purchases through the billing service.
    public class StoreManager : Singleton<StoreManager>
    {
        private const string CATALOGUE_FILE = "store_catalogue.json";

        public static event Action<Transaction> PurchaseSucceeded;
        public static event Action<string> PurchaseFailed;
        public static event Action RestorePurchasesFinished;
        public static event Action<string> RestorePurchasesFailed;

        public StoreCatalogue Catalogue { get; private set; }

        public bool StoreReady { get; private set; }

        // Builds the catalogue from its data, with each product's saved state
        public void Initialise()
        {
            var data = JSON.Deserialise(Resources.Load<TextAsset>(CATALOGUE_FILE).text) as Dictionary<string, object>;
            Catalogue = new StoreCatalogue((bool)data["verifyPurchases"]);

            foreach (object definition in (List<object>)data["products"])
            {
                var product = ScriptableObject.CreateInstance<StoreProduct>();
                product.Identifier = ((Dictionary<string, object>)definition)["identifier"] as string;
                product.Initialise();
                product.Load((Dictionary<string, object>)definition);
                Catalogue.Add(product);
            }

            StoreReady = BillingService.Connect();
            if (!StoreReady) return;

            // Prices are the store's to report, for each SKU of each product
            foreach (StoreProduct product in Catalogue.Products)
            {
                foreach (Purchasing purchasing in product.ProductPurchasing)
                {
                    var reported = BillingService.GetPrice(purchasing[StoreType.GooglePlay]);
                    if (reported != null)
                        purchasing.Pricing = new Pricing { Price = reported.Value.price, LocalisedPrice = reported.Value.localisedPrice, CurrencyCode = reported.Value.currencyCode };
                }
            }
        }

        public void PurchaseProduct(StoreProduct product)
        {
            BillingService.Purchase(product.PurchaseInformation[StoreType.GooglePlay], (receipt, transactionId) =>
            {
                Transaction transaction = new Transaction.Builder()
                    .SetProduct(product)
                    .SetReceipt(receipt)
                    .SetTransactionId(transactionId)
                    .SetProductIdentifier(product.Identifier)
                    .Build();
                product.OnPurchased(transaction);

                if (PurchaseSucceeded != null) PurchaseSucceeded(transaction);
            },
            error =>
            {
                if (PurchaseFailed != null) PurchaseFailed(error);
            });
        }

        public void RestorePurchases()
        {
            BillingService.Restore(skus =>
            {
                foreach (StoreProduct product in Catalogue.Products)
                {
                    if (Array.IndexOf(skus, product.PurchaseInformation[StoreType.GooglePlay]) >= 0)
                    {
                        product.OnRestored(new Transaction.Builder().SetProduct(product).SetProductIdentifier(product.Identifier).Build());
                    }
                }

                if (RestorePurchasesFinished != null) RestorePurchasesFinished();
            },
            error =>
            {
                if (RestorePurchasesFailed != null) RestorePurchasesFailed(error);
            });
        }
    }
}
