namespace MelriLor.Store
{
    // The stores a product can be sold on; the names are the keys of the SKUs in the catalogue data.
    public enum StoreType
    {
        GooglePlay
    }
}
