/*
 * Extension methods read typed attribute values from an XmlNode, returning a default when the
 * attribute is missing or cannot be parsed. Another picks localized child text for the device
 * language, with English as the fallback.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;
 
public static class XmlExtensions
{ 
    public static string GetAttributeString(this XmlNode node, string name, string defaultValue = "")
    {
        XmlAttribute attribute = node.Attributes[name];
        return attribute == null ? defaultValue : attribute.Value;
    }

    public static int GetAttributeInt(this XmlNode node, string name, int defaultValue = 0)
    {
        XmlAttribute attribute = node.Attributes[name];
        int value;
        // Invariant culture lets "1.5" or "42" parse the same way whatever the device locale.
        return attribute != null && int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    public static bool GetAttributeBool(this XmlNode node, string name, bool defaultValue = false)
    {
        XmlAttribute attribute = node.Attributes[name];
        bool value;
        // bool.TryParse accepts "true" or "false" in any letter case; other text gives the
        // default.
        return attribute != null && bool.TryParse(attribute.Value, out value) ? value : defaultValue;
    }

    public static float GetAttributeFloat(this XmlNode node, string name, float defaultValue = 0f)
    {
        XmlAttribute attribute = node.Attributes[name];
        float value;
        return attribute != null && float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
    }

    /// <summary>
    /// Reads every child element with the given name, using its Language attribute to choose the
    /// text. When several children share a language, the last one wins.
    /// </summary>
    public static string GetLocalizedText(this XmlNode node, string name)
    {
        string deviceLang = Application.systemLanguage.ToString();

        XmlNodeList nodeList = node.SelectNodes(name);
        string loc = string.Empty;
        string defaultLoc = string.Empty;

        foreach (XmlNode item in nodeList)
        {
            string itemLang = item.GetAttributeString("Language", string.Empty);

            if (itemLang == "English")
            {
                defaultLoc = item.InnerText;
            }
            if (itemLang == deviceLang)
            {
                loc = item.InnerText;
            }
        }

        // An empty device-language text also falls back to English; with neither present the
        // result is empty.
        return string.IsNullOrEmpty(loc) ? defaultLoc : loc;
    }
}
