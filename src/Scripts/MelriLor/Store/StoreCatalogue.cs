namespace MelriLor.Store
{
    using System.Collections.Generic;

    public class StoreCatalogue
    {
        private List<StoreProduct> m_products = new List<StoreProduct>();

        public StoreCatalogue(bool verifyPurchases)
        {
            VerifyPurchases = verifyPurchases;
        }

        public bool VerifyPurchases { get; private set; }

        public IEnumerable<StoreProduct> Products
        {
            get { return m_products; }
        }

        public StoreProduct this[string identifier]
        {
            get { return m_products.Find(p => p.Identifier == identifier); }
        }

        internal void Add(StoreProduct product)
        {
            m_products.Add(product);
        }
    }
}
