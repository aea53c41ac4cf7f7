// Stands in for MelriLor's analytics service: each event it would send is written to the log instead.
namespace MelriLor.Analytics
{
    using System.Collections.Generic;
    using System.Text;

    public class AnalyticEvent
    {
        private readonly StringBuilder m_text;

        public AnalyticEvent(string name)
        {
            m_text = new StringBuilder("Analytics: " + name);
        }

        public void AddString(string key, string value) { m_text.Append(" " + key + "=" + value); }
        public void AddInt(string key, int value) { m_text.Append(" " + key + "=" + value); }
        public void AddFloat(string key, float value) { m_text.Append(" " + key + "=" + value); }

        public void Send()
        {
            UnityEngine.Debug.Log(m_text.ToString());
        }
    }

    public static class Analytics
    {
        public static void Send(AnalyticEvent e)
        {
            e.Send();
        }

        public static AnalyticEvent UserInfoEvent()
        {
            return new AnalyticEvent("User Info");
        }

        public static AnalyticEvent ProductPurchasedEvent(string productId, string category, float price, string localisedPrice,
            string currencyCode, bool verifyPurchases, string receipt, Dictionary<string, object> transaction)
        {
            var e = new AnalyticEvent("Product Purchased");
            e.AddString("ProductId", productId);
            e.AddString("Category", category);
            e.AddFloat("Price", price);
            e.AddString("Currency", currencyCode);
            return e;
        }
    }
}
