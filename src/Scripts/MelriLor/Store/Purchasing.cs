namespace MelriLor.Store
{
    using System;
    using System.Collections.Generic;

    // One way to buy a product: a name and its SKU on each store.
    [Serializable]
    public class Purchasing
    {
        private Dictionary<StoreType, string> m_identifiers = new Dictionary<StoreType, string>();

        public Purchasing(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        // Prices as reported by the store; null until it reports them.
        public Pricing Pricing { get; set; }

        public string this[StoreType store]
        {
            get
            {
                string identifier;
                m_identifiers.TryGetValue(store, out identifier);
                return identifier;
            }
            set { m_identifiers[store] = value; }
        }
    }
}
