/*
 * Collects helpers: a static stopwatch for timing code, a singleton component with conversions
 * between strings, GUIDs, Base64, int arrays and colours, and a log filter that prints only for
 * registered categories.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;


public static class Timer
{
    /// <summary>
    /// Shared by all callers, so only one timing runs at a time. StartTimer must come first, or
    /// GetTimer and StopTimer throw on the null stopwatch.
    /// </summary>
    private static System.Diagnostics.Stopwatch stopWatch;
    private static string title;

    internal static void StartTimer(string a_title)
    {
        title = a_title;
        stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();
    }

    internal static double GetTimer()
    {
        System.TimeSpan ts = stopWatch.Elapsed;
        // Converts ticks to nanoseconds; for example, 1 ms is 10,000 ticks, which gives 1,000,000.
        return (1000000000.0 * ts.Ticks) / System.TimeSpan.TicksPerSecond;
    }

    internal static void StopTimer()
    {
        stopWatch.Stop();
        System.TimeSpan ts = stopWatch.Elapsed;
        long nanoSeconds = (long)((1000000000.0 * ts.Ticks) / System.TimeSpan.TicksPerSecond);
        // The "#,#" format groups thousands with commas, so 1234567 prints as "1,234,567".
        string elapsedTime = string.Format(nanoSeconds.ToString("#,#", System.Globalization.CultureInfo.InvariantCulture) + "ns (" + ts.TotalMilliseconds + "ms)");
        Debug.Log(title + " time: " + elapsedTime);
    }
}

public class Utility : MonoBehaviour
{
    private static Utility m_instance;
    private static HashSet<string> debugTypes = new HashSet<string>();

    

    public Utility()
    {

    }



    public static Utility Instance
    {
        get
        {
            return m_instance;
        }
    }






    void Awake()
    {
        // Registers the "Utility" category before logging, so the Awake message is printed.
        RegisterLog("Utility");
        Log("Utility", "Utility Awake");
        if (!m_instance)
        {
            DontDestroyOnLoad(this);
            m_instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    void OnEnable()
    {
    }

    public System.Guid StringToGUID(string a_value)
    {

        // An MD5 hash is 16 bytes, which fills a Guid exactly. The same string gives the same Guid
        // as long as Encoding.Default does not change.
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] hash = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(a_value));

        return new System.Guid(hash);
    }

    public string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }

    public string Base64Decode(string base64EncodedData)
    {
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }

    public string IntsToGuid(int[] ints)
    {
        // Writes each int as four bytes, most significant first, so 0x01020304 becomes 01 02 03
        // 04. The Guid constructor needs 16 bytes, so exactly four ints are expected.
        byte[] bytes = new byte[ints.Length * 4];

        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = (byte)((ints[i / 4] & (0xFF << (8 * (3 - i % 4)))) >> (8 * (3 - i % 4)));
        }

        System.Guid guid = new System.Guid(bytes);
        return guid.ToString();
    }

    public int[] GuidToInts(string a_guid)
    {
        System.Guid guid = new System.Guid(a_guid);
        // Reverses IntsToGuid: the 16 bytes regroup into four ints in the same byte order.
        byte[] guidBytes = guid.ToByteArray();

        int[] ints = new int[guidBytes.Length / 4];

        for (int i = 0; i < guidBytes.Length; i++)
        {
            ints[i / 4] |= guidBytes[i] << (8 * (3 - i % 4));
        }

        return ints;
    }

    // "RRGGBBAA" hex to a colour
    public bool GetColor(string a_hex, out Color a_color)
    {
        uint rgba;
        // On a parse failure rgba is 0, so the colour is fully transparent black and false is
        // returned.
        bool ok = uint.TryParse(a_hex, System.Globalization.NumberStyles.HexNumber, null, out rgba);
        // For example, "FF000080" gives red 1, green 0, blue 0 and alpha 128/255 ≈ 0.5.
        a_color = new Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
        return ok;
    }

    public static void RegisterLog(string a_type)
    {
        debugTypes.Add(a_type);
    }

    public static void Log(string a_type, string a_output)
    {
        // Messages for categories never passed to RegisterLog are dropped.
        if (debugTypes.Contains(a_type))
        {
            Debug.Log(a_type + ": " + a_output);
        }
    }

    public string UnityPath(string applicationPath)
    {
        string unityPath = string.Empty;
        // For example, with dataPath "/proj/Assets", the path "/proj/Assets/Tex/a.png" becomes
        // "Assets/Tex/a.png"; any other path gives an empty string.
        if (applicationPath.StartsWith(Application.dataPath))
        {
            unityPath = "Assets" + applicationPath.Substring(Application.dataPath.Length);
        }
        else
        {
            Debug.Log("ERROR: Path does not start with Application.Datapath");
        }

        return unityPath;
    }
}
