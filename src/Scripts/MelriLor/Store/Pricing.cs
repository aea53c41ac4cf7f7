namespace MelriLor.Store
{
    public class Pricing
    {
        public decimal Price;
        public string LocalisedPrice;
        public string CurrencyCode;

        public decimal GetPrice() { return Price; }
        public string GetLocalisedPrice() { return LocalisedPrice; }
        public string GetCurrencyCode() { return CurrencyCode; }
    }
}
