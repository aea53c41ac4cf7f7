/*
 * Holds one process-wide table that maps source UI strings to translations for the device
 * language, and applies it to UI Text components and to single phrases. ReadContent fills the
 * table from a localization XML element: conv entries map Application.systemLanguage names to
 * attribute names, and loc entries give the translated text. LoadLocConfig reads the cached file
 * or, if that fails, the bundled copy. LoadLocConfigS3 then fetches a remote file when its version
 * is ahead, overlays it and writes it to the cache for later launches. Both Translate methods and
 * both loaders do nothing while Global.GameState.localization_enabled is false.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
 
public class Localization
{
    private static Localization instance;

    /// <summary>
    /// Maps source text to translated text. Entries are only added or replaced, never cleared, so
    /// each config read overlays the previous one.
    /// </summary>
    Dictionary<string, string> loc;
    /// <summary>
    /// Maps an Application.systemLanguage name to the attribute name that holds that language's
    /// text in loc entries.
    /// </summary>
    Dictionary<string, string> languageConversion;
    /// <summary>
    /// Attribute name used to pick translations; it falls back to "en" when no conversion matches.
    /// </summary>
    string deviceLanguage;

    /// <summary>
    /// Raw Application.systemLanguage name; it stays null until ReadContent runs.
    /// </summary>
    string CurrentLanguage;

    public Localization()
    {
        loc = new Dictionary<string, string>();
        languageConversion = new Dictionary<string, string>();
    }

    /// <summary>
    /// The same file name is used for both the remote fetch and the local cache file.
    /// </summary>
    string ConfigName { get { return Global.prefix + "localization.xml"; } }
    



    /// <summary>
    /// Must be called after ReadContent, because ToLower on the still-null CurrentLanguage would
    /// throw.
    /// </summary>
    public string GetLanguage()
    {
        return CurrentLanguage.ToLower();
    }


    /// <summary>
    /// Created lazily on first access and shared from then on.
    /// </summary>
    public static Localization Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Localization();
            }
            return instance;
        }
    }

    void Add(string key, string value)
    {
        loc.Add(key, value);
    }


    public void Translate(string sceneName, GameObject root)
    {
        if (!Global.GameState.localization_enabled)
            return;

        // The true argument also collects Text components on inactive objects, so hidden panels
        // are translated as well.
        Text[] texts = root.GetComponentsInChildren<Text>(true);

        foreach (Text t in texts)
        {
            // A label is replaced only when its whole text equals a key; partial matches keep the
            // original.
            if (loc.ContainsKey(t.text))
            {
                t.text = loc[t.text];
            }
        }
    }

    public string Translate(string phrase)
    {
        // This check comes before the null test, so when localization is disabled a null phrase is
        // returned as null.
        if (!Global.GameState.localization_enabled)
            return phrase;

        if (phrase == null) return string.Empty;

        if (loc.ContainsKey(phrase))
        {
            return loc[phrase];
        }

        return phrase;
    }

    /// <summary>
    /// Builds languageConversion and loc from the children of a localization element. The version
    /// attribute feeds the check in LoadLocConfigS3.
    /// </summary>
    public void ReadContent(ref XmlNode node, bool checkVersion = false)
    {

        deviceLanguage = "en";

        if (node.Attributes["version"] != null)
        {            
            try
            {
                // GetAttributeFloat returns 0 for an unparseable value, so a malformed version
                // counts as version 0.
                Profile.CurrentLocLocalVer = node.GetAttributeFloat("version");
            }
            catch { }
        }
        Global.Log("Version: Localization system is using version " + Profile.CurrentLocLocalVer + " of the XML");

        SystemLanguage language = Application.systemLanguage;
        XmlNodeList languageConversions = node.SelectNodes("conv");

        foreach (XmlNode item in languageConversions)
        {
            // Both attributes are needed. For example, unity="French" standard="fr" on a French
            // device makes "fr" the attribute read from each loc entry.
            if ((item.Attributes["unity"] == null || item.Attributes["standard"] == null))
            {
                continue;
            }

            string unityLang = item.GetAttributeString("unity");
            string standardLang = item.GetAttributeString("standard");

            // A later conv with the same unity name replaces the earlier one.
            if (languageConversion.ContainsKey(unityLang)) { languageConversion.Remove(unityLang); }

            Global.Log("Translation: Conversion added for " + unityLang + " to " + standardLang);

            languageConversion.Add(unityLang, standardLang);
        }

        var lang = language.ToString();

        CurrentLanguage = lang;            

        if (languageConversion.ContainsKey(lang))
        {
            deviceLanguage = languageConversion[lang];
        }

        Global.Log("Translation: Language set to " + deviceLanguage);


        XmlNodeList locNodes = node.SelectNodes("loc");

        // Entries without a key are skipped; the device-language attribute is read first.
        foreach (XmlNode locNode in locNodes)
        {
            if (locNode.Attributes["key"] == null)
            {
                continue;
            }

            string key = locNode.GetAttributeString("key");

            string translation = string.Empty;


            if (locNode.Attributes[deviceLanguage] != null)
            {
                translation = locNode.GetAttributeString(deviceLanguage);
            }

            // The "a_" prefixed attribute overrides the plain one when both exist.
            if (locNode.Attributes["a_"+deviceLanguage] != null)
            {
                translation = locNode.GetAttributeString("a_" + deviceLanguage);
                Global.Log("Translation: Android loc node found");
            }

            // Turns the two-character sequences \n and \r into real line breaks, so keys match
            // Text contents that span lines.
            key = key.Replace("\\n", "\n");
            key = key.Replace("\\r", "\r");
            translation = translation.Replace("\\n", "\n");
            translation = translation.Replace("\\r", "\r");

            // An empty translation is not stored, so Translate returns the source phrase for it; a
            // duplicate key replaces the earlier entry.
            if (translation != string.Empty)
            {
                if (this.loc.ContainsKey(key)) this.loc.Remove(key);
                this.loc.Add(key, translation);
            }

        }

    }


    /// <summary>
    /// Returns false on malformed XML or a missing localization root; otherwise it passes the root
    /// to ReadContent and returns true.
    /// </summary>
    private bool ReadLocConfig(string xml, bool checkVersion = false)
    {

        XmlDocument doc = new XmlDocument();
        // With no resolver, no external DTD or entity is fetched while parsing.
        doc.XmlResolver = null;

        try
        {
            doc.LoadXml(xml);
        }
        catch (XmlException e)
        {
            Global.Log("Problem loading the XML content: " + e.Message);
            return false;
        }


        XmlNode node = doc.SelectSingleNode("localization");
        
        if (node == null)
        {
            Global.Log("XML content doesn't contain a localization node");
            return false;
        }

        ReadContent(ref node, checkVersion);

        return true;
    }

    /// <summary>
    /// Performs the same checks as ReadLocConfig without touching the table, so bad remote content
    /// can be rejected before anything is read.
    /// </summary>
    static bool CheckLocValidity(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        try
        {
            doc.LoadXml(xml);
        }
        catch (XmlException e)
        {
            Global.Log("Problem loading the XML content: " + e.Message);
            return false;
        }


        XmlNode node = doc.SelectSingleNode("localization");
        if (node == null)
        {
            Global.Log("XML content doesn't contain a localization node");
        }

        return node != null;
    }

    /// <summary>
    /// Waits on the offline load through the caller's MonoBehaviour, since this class cannot start
    /// coroutines itself.
    /// </summary>
    public IEnumerator LoadLocConfig(MonoBehaviour monitor)
    {
        if (!Global.GameState.localization_enabled)
            yield break;

        yield return monitor.StartCoroutine(LoadLocConfigOffline());        
    }

    /// <summary>
    /// Run this after LoadLocConfig, so the version comparison uses the version of the cached or
    /// bundled file just read.
    /// </summary>
    public IEnumerator LoadLocConfigS3(MonoBehaviour monitor)
    {
        if (!Global.GameState.localization_enabled)
            yield break;

        // For example, a local version of 2 and a remote version of 3 trigger a fetch; equal
        // versions skip it.
        if (Profile.CurrentLocLocalVer >= Global.currentLocS3Ver)
        {
            Global.Log("Version: Not using the S3 version for Loc");

            yield break;
        }
        else
        {
            Global.Log("Version: Grabbing the S3 version for Loc");
        }


        Global.Log("Translation: Update to the S3 localization file triggered");

        string s3Path = Global.GetS3Path();
        // A fresh GUID in the query string makes each URL unique, so no cached response is reused.
        string configUrl = s3Path + "/" + ConfigName + "?nocache=" + System.Guid.NewGuid().ToString("D");
        Global.Log("Translation: Attempting to load the loc config from S3 at: " + configUrl);
        using (WWW www = new WWW(configUrl))
        {
            float timeout = 0.0f;
            float timeMax = 10.0f;

            // Adds each frame's deltaTime and gives up after 10 seconds, keeping whatever table is
            // already loaded.
            while (!www.isDone)
            {
                timeout = timeout + Time.deltaTime;
                if (timeout >= timeMax)
                {
                    Global.Log("Translation: S3 took too long to get localization.xml so defaulting to local");
                    yield break;
                }

                yield return null;
            }

            if (www.error == null)
            {
                Global.Log("Translation: Loaded localization config from the S3");


                // Invalid remote content is dropped before ReadLocConfig, so it never reaches the
                // cache.
                if (!CheckLocValidity(www.text))
                {
                    Global.Log("Translation: Unable to load loc config from S3: " + www.error);
                    yield break;
                }


                // The remote file is only written to the cache after it has been read
                // successfully.
                if (!ReadLocConfig(www.text, true))
                {
                    yield return monitor.StartCoroutine(LoadLocConfigOffline());
                    yield break;
                }

                string cachePath = Global.GetCachePath();

                if (!Directory.Exists(cachePath))
                {
                    Global.Log("Translation: Creating Directory: " + cachePath);
                    Directory.CreateDirectory(cachePath);
                }
                try
                {
                    // Saving here lets LoadLocConfigOffline pick up the newer file on the next
                    // launch.
                    string cacheFilename = Path.Combine(cachePath, ConfigName);
                    File.WriteAllText(cacheFilename, www.text);
                    Global.Log("Translation: Saved loc config into cache");
                }
                catch (DirectoryNotFoundException)
                {
                    Global.Log("Translation: Directory Not Found: " + cachePath);
                }
            }
            else
            {
                Global.Log("Translation: Unable to load loc config from S3: " + www.error);
            }
        }
    }

    /// <summary>
    /// Tries the cache file first and returns as soon as one read succeeds; otherwise it falls
    /// through to the copy bundled with Bootstrap.
    /// </summary>
    IEnumerator LoadLocConfigOffline()
    {
        Global.Log("Translation: Attempting to load loc config from local cache");
        // The cache file is read through WWW with a file URL, so the read can be yielded on like a
        // download.
        string url = "file:///" + Path.Combine(Global.GetCachePath(), ConfigName);
        using (WWW www = new WWW(url))
        {
            yield return www;

            if (www.error == null)
            {
                try
                {
                    Global.Log("Translation: Loaded loc config from local cache");

                    if (ReadLocConfig(www.text, true))
                    {
                        yield break;
                    }
                }
                catch (System.Exception ex)
                {
                    Global.Log("Translation: Problem loading loc config from local cache: " + ex.Message);
                }
            }
            else
            {
                Global.Log("Translation: Unable to load loc config from local cache");
            }
        }

        Global.Log("Translation: Attempting to load loc config from package");

        // The Unity object check skips this step when no bundled config is assigned, which leaves
        // the table as it was.
        if (Bootstrap.Instance.bundleLocConfig)
        {
            ReadLocConfig(Bootstrap.Instance.bundleLocConfig.text, true);
        }
    }
}
