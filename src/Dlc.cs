using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Handles the downloading of assetbundles from the prep server, manages the
// versions present on the local machine and the entire prep / production process.
internal static class Dlc
{
    /// <summary>
    /// Both delegates may be passed a null pack. LoadBundlesByStageCo reports completion with null.
    /// </summary>
    public delegate void BackgroundLoadCompleted(DlcPack pack);
    public delegate void PackLoadDelegate(DlcPack pack);

    public static System.Version AppVersion;

    /// <summary>
    /// One entry per in-flight download. It is added before the request is awaited, so
    /// IsPackLoading sees it at once.
    /// </summary>
    private static List<ActiveDownload> activeDownloads = new List<ActiveDownload>();
    /// <summary>
    /// Pack id mapped to the version handed to AssetLoader. CreateAndRegisterPack uses Add, so an
    /// id must be removed by UnloadPack before it can be registered again.
    /// </summary>
    private static Dictionary<string, int> _loadedVersions = new Dictionary<string, int>();

    // Polling of pack statuses
    public static List<PackStatus> statusList = new List<PackStatus>();

    /// <summary>
    /// Per-pack state that is polled for display. englishStatus is free text. Status is also read
    /// by LoadBundleByIdCo to decide whether to flush.
    /// </summary>
    public class PackStatus
    {
        public bool compatibleDownload;
        public int highestLocalVersion;
        public string englishStatus;
        public string id;

        private PACK_STATUS status;
        private PACK_STATUS lastStatus;

        public PackStatus(string a_id)
        {
            id = a_id;
            englishStatus = "Status hasn't been updated";
            Status = PACK_STATUS.NONE;
            highestLocalVersion = 0;
            compatibleDownload = false;
        }

        public PACK_STATUS LastStatus
        {
            get { return lastStatus; }
        }

        /// <summary>
        /// lastStatus is overwritten even when the value is unchanged, so two equal sets in a row
        /// make LastStatus equal Status.
        /// </summary>
        public PACK_STATUS Status
        {
            get { return status; }
            set
            {
                lastStatus = status;
                if (status == value)
                {
                    return;
                }
                status = value;
            }
        }

        public void SetStatus(string a_textStatus, PACK_STATUS a_status)
        {
            englishStatus = a_textStatus;
            Status = a_status;
        }

        public void SetHighestLocalVersion(int a_highestLocalVersion)
        {
            highestLocalVersion = a_highestLocalVersion;
        }

        public void SetCompatible(bool a_enable)
        {
            compatibleDownload = a_enable;
        }
    }

    // Adds a pack status .. this should really only be called by the creation of a pack
    public static PackStatus AddPackStatus(string a_id)
    {
        // Already exists?
        for (int i = 0; i < statusList.Count; ++i)
            if (statusList[i].id == a_id)
                return statusList[i];
        // Only reached for a new id, so there is at most one entry per pack id.
        PackStatus l_ps = new PackStatus(a_id);
        statusList.Add(l_ps);
        return l_ps;
    }

    // returns the status for a pack .. NULL if one doesn't exist
    public static PackStatus GetPackStatus(string a_id)
    {
        // Callers in this class use the result without a null check, so AddPackStatus must already
        // have run for the pack.
        for (int i = 0; i < statusList.Count; ++i)
            if (statusList[i].id == a_id)
                return statusList[i];
        return null;
    }

    // Unloads a load status
    public static void UnloadPackStatus(string a_id)
    {
        // The entry is kept and only reset to NONE. A later AddPackStatus returns this same
        // object.
        for (int i = 0; i < statusList.Count; ++i)
            if (statusList[i].id == a_id)
            {
                statusList[i].Status = PACK_STATUS.NONE;
                return;
            }
    }

    public static string IndexName
    {
        get { return Global.prefix + "index.xml"; }
    }

    private static DlcIndex index = null;
    private static DlcIndex prepIndex = null;

    public static int IndexVersion
    {
        get
        {
            // -1 until CommitPrepContent has promoted a prep index.
            if (index == null)
            {
                return -1;
            }

            return index.Version;
        }
    }

    public static string IndexXML
    {
        get
        {
            // Returns the prep text, which can be newer than the committed index.
            return prepIndexText;
        }
    }

    public static string RemoteUrl
    {
        get;
        set;
    }

    public static bool IsLoading
    {
        get
        {
            return activeDownloads.Count > 0;
        }
    }

    public static Dictionary<string, DlcPack> PrepIndexPacks
    {
        get
        {
            // Throws until LoadPrepIndex has set prepIndex.
            return prepIndex.IndexPacks;
        }
    }

    private static string prepIndexText = string.Empty;

    private static DlcIndex bundleIndex = null;
    private static string bundleText = string.Empty;

    private static DlcIndex cacheIndex = null;
    private static string cacheText = string.Empty;

    // the AWS bucket has a tendancy to cache the index file even
    // if we don't want it so this is just to allow a cache miss
    // every time the user checks
    private static string RandomParameter()
    {
        // Format "D" gives 32 hex digits in 8-4-4-4-12 groups, so each call gives a new query
        // string.
        return "?nocache=" + Guid.NewGuid().ToString("D");
    }

    /// <summary>
    /// Valid means the XML parses and has a root element Dlc with a Packs child. Both missing nodes
    /// are logged before returning.
    /// </summary>
    private static bool CheckIndexValidity(string xml)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // A null resolver stops external DTDs or entities from being fetched while parsing.
        xmlDoc.XmlResolver = null;

        try
        {
            xmlDoc.LoadXml(xml);
        }
        catch (XmlException e)
        {
            Global.Log("Problem loading the XML content: " + e.Message);
            return false;
        }

        XmlNode dlcNode = xmlDoc.SelectSingleNode("Dlc");

        if (dlcNode == null)
        {
            Global.Log("XML content doesn't contain DLC node");
        }

        XmlNode packNode = xmlDoc.SelectSingleNode("Dlc/Packs");

        if (packNode == null)
        {
            Global.Log("XML content doesn't contain Packs node");
        }

        return packNode != null && dlcNode != null;
    }

    // Loads the prep index from the server and falls back to the bundle or cache index
    // when either of those is at least as recent
    public static System.Collections.IEnumerator LoadPrepIndex(MonoBehaviour monitor)
    {
        AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
        // Must run before the version comparison below, which reads bundleIndex.Version without a
        // null check.
        DownloadBundleIndex();

        yield return monitor.StartCoroutine(DownloadCacheIndex());

        // Cleared so that a prep index from an earlier call is never mistaken for a fresh server
        // result.
        prepIndex = null;

        if (Bootstrap.Instance.IsInternetAvailable())
        {
            string indexUrl = RemoteUrl + "/" + IndexName + RandomParameter();
            Global.Log("DLC: Attempting to load prep index from server at: " + indexUrl);

            using (WWW www = new WWW(indexUrl))
            {
                // This counts Time.deltaTime, which is scaled game time. With Time.timeScale at 0
                // the ten-second limit is never reached.
                float timeout = 0;
                float timeMax = 10; // 10 seconds then give up
                bool done = false;
                while (!done)
                {
                    try
                    {
                        done = www.isDone;
                    }
                    catch (Exception e)
                    {
                        Global.Log("www.done exception: " + e.Message);
                        done = false;
                    }
                    timeout += Time.deltaTime;
                    if (timeout >= timeMax)
                    {
                        Global.Log("S3 took too long so defaulting to local");
                        // After a timeout the request is still read below. The try/catch there
                        // covers reading an unfinished request.
                        break;
                    }
                    yield return null;
                }

                try
                {
                    if (www.error == null)
                    {
                        Global.Log("DLC: S3 read returned data");
                        Global.Log("DLC: " + www.text);

                        if (CheckIndexValidity(www.text))
                        {
                            // only set the prep index if we got a version back, this way we don't accidentally overwrite the prod version
                            prepIndex = new DlcIndex(www.text);
                            prepIndexText = www.text;
                        }
                    }
                    else
                    {
                        Global.Log("DLC: ERROR: " + www.error);
                    }
                }
                catch
                {
                    Global.Log("Exception when checking for error on www (www probably hasn't initialized): " + www.error);
                }
            }
        }

        // Use the bundle if it's newer than prep otherwise we're just going to get bundle packs marked as corrupt (when they don't exist in the PC/Mac/Amazon prep area)
        if (prepIndex == null || bundleIndex.Version >= prepIndex.Version)
        {
            Global.Log("DLC: Using bundle index as prep is either missing or bundle index version is more recent than the prep");
            prepIndex = bundleIndex;
            prepIndexText = bundleText;
        }

        // Use the cache if it's newer than prep
        if (cacheIndex != null && cacheIndex.Version >= prepIndex.Version)
        {
            Global.Log("DLC: Using cache index to replace prep as cache version is more recent than prep");
            prepIndex = cacheIndex;
            prepIndexText = cacheText;
        }
    }

    /// <summary>
    /// Replaces prepIndex only when the server version is strictly newer than each of the
    /// committed, bundle and cache indexes that are present. CommitPrepContent must run to persist
    /// it. There is no timeout here.
    /// </summary>
    public static System.Collections.IEnumerator IntegrateLatestIndex()
    {
        string indexUrl = RemoteUrl + "/" + IndexName + RandomParameter();
        Debug.Log("DLC: Attempting to load prep index from server at: " + indexUrl);

        using (WWW www = new WWW(indexUrl))
        {
            yield return www;

            if (www.error == null)
            {
                Global.Log("DLC: Using S3 index");

                if (CheckIndexValidity(www.text))
                {
                    DlcIndex tempPrepIndex = new DlcIndex(www.text);
                    Global.Log("DLC: S3 Version" + tempPrepIndex.Version);

                    if (index != null && index.Version >= tempPrepIndex.Version)
                    {
                        Global.Log("DLC: Local index version check has stopped new S3 being used (Local Index: "
                            + index.Version + ", New Index: " + tempPrepIndex.Version + ")");

                        // Each early exit leaves prepIndex and prepIndexText unchanged.
                        yield break;
                    }

                    if (bundleIndex != null && bundleIndex.Version >= tempPrepIndex.Version)
                    {
                        Global.Log("DLC: Bundle index version check has stopped new S3 being used (Bundle Index: "
                            + bundleIndex.Version + ", New Index: " + tempPrepIndex.Version + ")");

                        yield break;
                    }

                    if (cacheIndex != null && cacheIndex.Version >= tempPrepIndex.Version)
                    {
                        Global.Log("DLC: Cache index version check has stopped new S3 being used (Cache Index: "
                            + cacheIndex.Version + ", New Index: " + tempPrepIndex.Version + ")");

                        yield break;
                    }

                    prepIndex = new DlcIndex(www.text);
                    prepIndexText = www.text;
                }
                else
                {
                    Global.Log("DLC: Index isn't valid. Probably a firewall issue");
                }

                // Skips the error log below, which is only reached when the request failed.
                yield break;
            }
            else
            {
                // no internet
                Debug.Log("IntegrateLatestIndex errored");
            }

            Global.Log("DLC: ERROR: " + www.error);
        }
    }

    // the dll loader bit needs this to fail if the pack should be downloaded from the internet but hasn't been
    public static bool IsPackValid(DlcPack pack, bool blocking)
    {
        // Assumes a status entry exists for this pack. Null here throws at the first
        // SetCompatible.
        PackStatus l_ps = GetPackStatus(pack.Id);

        if (!OKToShow(pack))
        {
            l_ps.SetCompatible(false);
            return false;
        }

        if (!Global.usingAssetBundles)
        {
            l_ps.SetCompatible(true);
            return true;
        }

        int highestVersion = GetLocalVersion(pack);

        if (pack.PrivateUpdate && highestVersion == 0)
        {
            l_ps.SetCompatible(false);
            return false;
        }

        if (pack.MustHave && highestVersion == 0)
        {
            l_ps.SetCompatible(false);
            return false;
        }

        // A ForceMinVersion of 1 disables this check, and so does having no local copy
        // (highestVersion 0). The check is applied only when blocking.
        if (blocking && pack.ForceMinVersion != 1 && highestVersion != 0 && pack.ForceMinVersion > highestVersion)
        {
            l_ps.SetCompatible(false);
            return false;
        }

        // If we're not visible we're not valid or at least not yet
        if (pack.visibleTime > Global.GameState.totalSubscriptionSeconds)
        {
            // Returns without touching the compatible flag, so it keeps its previous value.
            return false;
        }

        // work out progressive release date, NOT subscription
        var currentDays = Global.GameState.totalSubscriptionSeconds / 86400;
        var packDays = pack.visibleTime / 86400;

        System.DateTime today = System.DateTime.UtcNow;
        today = new System.DateTime(today.Year, today.Month, today.Day, 0, 0, 0);

        // get the last time they've purchased
        int numDaysAgoPurchased = currentDays - packDays;
        // Midnight UTC moved back 8 hours, so midnight becomes 16:00 on the previous day, before
        // the days are subtracted.
        System.DateTime lastPurchaseDate = today + System.TimeSpan.FromHours(-8);
        lastPurchaseDate = lastPurchaseDate.AddDays(-numDaysAgoPurchased);

        // "ddd" is the abbreviated day name in the current culture.
        var day = lastPurchaseDate.ToString("ddd");

        pack.availableDay = day;

        l_ps.SetCompatible(true);

        return true;
    }



    public static IEnumerator LoadAndUpdatePack(DlcPack pack, bool inGame)
    {
        SetLoadingState(pack);

        PackStatus l_ps = GetPackStatus(pack.Id);

        string url = GetPackPath(pack);

        // Without asset bundles every pack is reported READY and nothing is loaded.
        if (!Global.usingAssetBundles)
        {
            l_ps.SetStatus("Asset bundles are switched off so status is invalid", PACK_STATUS.READY);
            Global.Log("DLC: Asset bundles are switched off so not background downloading. Pack ID:" + pack.Id);
            yield break;
        }

        // Check to see if we have any version at all, if not then download from Prep (which will be the production version)
        bool goodEnough = true;
        int highestVersion = GetLocalVersion(pack);
        l_ps.SetHighestLocalVersion(highestVersion);
        Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + " highest local version is " + highestVersion);

        if (pack.PrivateUpdate && highestVersion == 0)
        {
            l_ps.SetStatus("Private update and we don't have a copy of it", PACK_STATUS.NOT_AVAILABLE);
            Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + " is a private update and we don't have a copy of it. Not loading");
            yield break;
        }

        // make sure pack should be visible
        if (pack.visibleTime > Global.GameState.totalSubscriptionSeconds)
        {
            l_ps.SetStatus("Pack is not visible to the user yet due to subscription time being less than required level", PACK_STATUS.NOT_AVAILABLE);
            Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + " is not visible due to subscription time being less than required level");
            yield break;
        }

        if (pack.MustHave && highestVersion == 0)
        {
            l_ps.SetStatus("MustHave set but we don't have a local version", PACK_STATUS.NOT_AVAILABLE);
            Global.Log("DLC: GoodEnough false: MustHave set but we don't have a local version");
            goodEnough = false;
        }

        if (pack.ForceMinVersion != 1 && highestVersion != 0 && pack.ForceMinVersion > highestVersion)
        {
            l_ps.SetStatus("Available local version doesn't meet the ForceMinVersion spec", PACK_STATUS.NOT_AVAILABLE);
            Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + ": GoodEnough false: Available version does not meet the ForceMinVersion spec");
            goodEnough = false;
        }

        // Only subscribers, packs with a FreeId and mini sets skip the local load and go straight
        // to download. Others stay good enough and stop at the no-local-version check below.
        if (inGame && highestVersion == 0)
        {
            // test if this is a paid user and not a free weekly user (or it's a mini set)
            if (Global.GameState.isSubscribed || pack.FreeId != null || pack.Id.Contains("mini"))
            {
                l_ps.SetStatus("We're in-game and we don't have a local version available", PACK_STATUS.NONE);
                Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + ": GoodEnough false: We're in-game and we don't have a local version so grab the latest available");
                goodEnough = false;
            }
        }

        if (goodEnough)
        {
            Global.Log("DLC: Pack " + pack.Id + " version " + highestVersion + " is a 'Good Enough' load");

            // The newer version is fetched in the background without waiting. This run still loads
            // the older local copy.
            if (inGame && highestVersion < pack.Version)
            {
                // test if this is a paid user and not a free weekly user (or it's a mini set)
                if (Global.GameState.isSubscribed || pack.FreeId != null || pack.Id.Contains("mini"))
                {
                    l_ps.SetStatus("More recent version is available online", PACK_STATUS.NONE);
                    // this is async, it'll update on the next launch
                    Bootstrap.Instance.StartCoroutine(StartBackgroundDownload(pack, url));
                }
            }

            if (goodEnough && highestVersion == 0)
            {
                l_ps.SetStatus("No local version available", PACK_STATUS.NOT_AVAILABLE);
                Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + ": Any version is good enough but exiting as we don't have a local version (don't update a pack that we haven't downloaded yet)");
                yield break;
            }

            if (IsRegistered(pack, highestVersion))
            {
                l_ps.SetStatus("Local version available and ok to use", PACK_STATUS.READY);
                Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + " is already registered so not attempting to load it");
                yield break;
            }

            // Only treated as loading when the version being downloaded is the one we would load
            // anyway.
            if (IsPackLoading(pack) && pack.Version == highestVersion)
            {
                l_ps.SetStatus("Pack is loading in the background", PACK_STATUS.DOWNLOADING);
                Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + " is loading so not attempting to load it again");
                yield break;
            }

            // If the cached copy fails to register, execution falls through to the bundle load
            // below.
            if (IsPackInCacheArea(url, highestVersion))
            {
                l_ps.SetStatus("Pack is in cache and ok to use", PACK_STATUS.READY);

                LoadBundleFromCache(url, pack, highestVersion);

                if (AssetLoader.IsBundleLoaded(pack.Id) || !Global.usingAssetBundles)
                {
                    Global.Log("DLC: Found pack version " + highestVersion + " in cache area so not background downloading. Pack ID:" + pack.Id + " for " + url);
                    yield break;
                }
                
            }

            if (pack.originalBundle)
            {
                url = GetPackPath(pack, forceToBundle: true);
            }

            // On Android a good-enough pack skips these local loads and reaches the background
            // download at the end. That download uses the package path if the url was switched
            // above.
            bool handleBundlesLocally = true;

            // get rid of Android downloads from Bundle or cache as they probably are broken due to some Unity Android dependent bugs
            if (Global.isAndroid)
            {
                handleBundlesLocally = false;
            }

            if (handleBundlesLocally)
            {

                // Loads from streamingAssets using pack.Url, not the url variable.
                if (LoadPackFromBundle(pack, highestVersion))
                {
                    l_ps.SetStatus("Pack is in the bundle and is ok to use", PACK_STATUS.READY);
                    Global.Log("DLC: Loaded " + pack.Id + " from Bundle at url " + url);
                    yield break;
                }
                else
                {
                    l_ps.SetStatus("Pack should be in the bundle but it can't be loaded", PACK_STATUS.BAD_PACK);
                    Global.Log("DLC: Failed to find " + pack.Id + " in Bundle at url " + url);
                    yield break;
                }
            }
        }

        // Reached only when the pack is not good enough or on Android.
        yield return Bootstrap.Instance.StartCoroutine(StartBackgroundDownload(pack, url));       // This is the only guaranteed url we'll have so start the download in the background

    }

    private class ActiveDownload
    {
        public string id;
        public WWW www;

        public ActiveDownload(string a_id, WWW a_www)
        {
            www = a_www;
            id = a_id;
        }
    }

    private enum cachedPackStatus
    {
        notCached,
        Cached,
        Stale
    }

    public static IEnumerator StartBackgroundDownload(DlcPack pack, string url)
    {
        PackStatus l_ps = GetPackStatus(pack.Id);

        // Deduplicated by pack id only, whatever the version being downloaded.
        if (IsPackLoading(pack))
        {
            // already downloading
            l_ps.SetStatus("Pack Downloading...", PACK_STATUS.DOWNLOADING);
            yield break;
        }

        // A file named "_<version>" means the download finished but has not been flushed to the
        // cache yet.
        if (IsPackInBackgroundArea(url, pack.Version))
        {
            // we have it downloaded but not opened so quick test the staus - it should be UNRELEASED
            if (pack.Released)
            {
                l_ps.SetStatus("In background download area. Awaiting dependencies", PACK_STATUS.AWAITING_DEPENDENCIES);
            }
            else
            {
                l_ps.SetStatus("In background download area but is unreleased", PACK_STATUS.UNRELEASED);
            }

            Global.Log("DLC: Found pack version " + pack.Version + " in background download area so no need to download again. Pack ID:" + pack.Id + " for " + url);
            yield break;
        }

        using (WWW www = new WWW(url))
        {
            l_ps.SetStatus("In background download queue", PACK_STATUS.DOWNLOADING);
            ActiveDownload currentDownload = new ActiveDownload(pack.Id, www);
            activeDownloads.Add(currentDownload);

            yield return www;

            if (www.error == null && www.bytesDownloaded > 10000)
            { // update read check for release as S3 is returning back 'There is no content with the specified key'
                Global.Log("DLC: Background Download of " + pack.Id + " complete");
                l_ps.SetStatus("Background download complete", PACK_STATUS.READY);
                // Stored as "_<version>". FlushBackgroundToCache later renames it to "<version>".
                SaveBackground(url, pack.Version, www.bytes);
            }
            else
            {
                Global.Log("DLC: Background Download of " + pack.Id + " failed with error: " + www.error);
                // The same text is used as on success, so only Status tells them apart.
                // NOT_AVAILABLE here stops LoadBundleByIdCo from flushing.
                l_ps.SetStatus("Background download complete", PACK_STATUS.NOT_AVAILABLE);
            }

            activeDownloads.Remove(currentDownload);
        }
    }

    public static bool OKToShow(DlcPack pack)
    {
        if (!pack.Released)
        {
            return false;
        }

        // Stage 300 and above is never shown.
        if (pack.Stage >= 300)          // So that the sets only show when our first pass is succesfully downloaded
        {
            return false;
        }

        return true;

    }

    // Move downloaded files into cache area
    public static void FlushBackgroundToCache()
    {
        // setup
        foreach (DlcPack pack in prepIndex.IndexPacks.Values)
        {
            if (!OKToShow(pack))
            {
                continue;
            }

            string url = GetPackPath(pack);

            if (IsPackInCacheArea(url, pack.Version))
            {
                continue;
            }

            if (!IsPackInBackgroundArea(url, pack.Version))
            {
                continue;
            }

            if (AssetLoader.IsBundleLoaded(pack.Id))
            {
                // Can't have a loaded asset bundle and replace it from the cache so signal that this should be updated on a restart
                PackStatus l_ps = GetPackStatus(pack.Id);
                l_ps.SetStatus("Awaiting Main Menu exit", PACK_STATUS.REFRESH_NEEDED);
                continue;
            }
            else
            {
                pack.BDComplete = true;
            }
        }

        foreach (DlcPack pack in prepIndex.IndexPacks.Values)
        {
            if (!pack.BDComplete)
            {
                continue;
            }

            // unload pack so can clear down
            if (AssetLoader.IsBundleLoaded(pack.Id))
            {
                UnloadPack(pack);
            }

            string url = GetPackPath(pack);

            string cacheDirectory = Global.GetCachePath();
            string bundlePath = Path.GetFileName(url);

            cacheDirectory = Path.Combine(cacheDirectory, bundlePath);
            // For example, a url ending "cards.unity3d" at version 7 moves cache/cards.unity3d/_7
            // to cache/cards.unity3d/7.
            string downloadPath = Path.Combine(cacheDirectory, "_" + pack.Version.ToString());
            string cachePath = Path.Combine(cacheDirectory, pack.Version.ToString());

            // File.Move throws if the destination exists, so any earlier copy is removed first.
            if (File.Exists(cachePath))
            {
                File.Delete(cachePath);
            }

            File.Move(downloadPath, cachePath);

            // Registers the new file before the cleanup below deletes every other file.
            LoadBundleFromCache(url, pack, pack.Version);

            // Delete backgrounded packs that are older than the most recent
            string[] files = Directory.GetFiles(cacheDirectory);

            // Removes every file except this version, including older versions and other "_"
            // downloads.
            for (int i = 0; i < files.Length; ++i)
            {
                string fileName = Path.GetFileName(files[i]);

                if (fileName == pack.Version.ToString())
                {
                    continue;
                }

                Global.Log("DLC: Deleting cached pack " + files[i]);

                if (File.Exists(files[i]))
                {
                    File.Delete(files[i]);
                }
            }

            // Update status to Ready
            PackStatus l_ps = GetPackStatus(pack.Id);
            l_ps.SetStatus("Pack Flushed and Ready to Use", PACK_STATUS.READY);

            // Cleared so the next flush does not move this pack again.
            pack.BDComplete = false;
        }

        // Always commits, even when no pack was moved.
        CommitPrepContent();
    }

    // It'll eventually be wiser to split this into pack commit and file commits
    public static void CommitPrepContent()
    {
        prepIndex.UpdatePackStatus();	// update pack states with current date for later stats

        // Save production xml and save the whole thing into the cache area
        string cacheDirectory = Global.GetCachePath();

        if (!Directory.Exists(cacheDirectory))
        {
            Global.Log("DLC: Creating Directory: " + cacheDirectory);
            Directory.CreateDirectory(cacheDirectory);
        }

        try
        {
            string cachePath = Path.Combine(cacheDirectory, IndexName);
            File.WriteAllText(cachePath, prepIndexText);
        }
        catch (DirectoryNotFoundException)
        {
            Global.Log("DLC: Directory Not Found: " + cacheDirectory);
        }

        index = prepIndex;             // for external use the index will always be the most up to date, until the program is reloaded anyway
    }

    public static Dictionary<string, DlcPack> GetPackDictionary()
    {
        // Throws until CommitPrepContent has run.
        return index.IndexPacks;
    }

    // so this produces the list of packs with the most recent version that is cached
    private static void LoadBundleFromCache(string uri, DlcPack pack, int versionToLoad) // packs that we want to load from cache disk
    {
        // Load Bundles into memory
        string bundlePath = Path.GetFileName(uri);
        string cacheDirectory = Global.GetCachePath();

        cacheDirectory = Path.Combine(cacheDirectory, bundlePath);

        if (!Directory.Exists(cacheDirectory))
        { // don't try to register if we don't have the bundle in the cache first
            return;
        }

        string[] files = Directory.GetFiles(cacheDirectory);
        for (int i = 0; i < files.Length; ++i)
        { // here we are checking all cached files older than the current one
            if (Path.GetFileName(files[i]) != versionToLoad.ToString())
            {
                continue; // scroll through until we find the exact dll we need
            }

            if (pack.Version == versionToLoad)
            {
                Global.Log("DLC: Pack " + pack.Id + " version " + pack.Version + " is the latest version. Registering it");
            }
            else
            {
                Global.Log("DLC: Pack " + pack.Id + " version " + versionToLoad + " registered (not the latest version)");
            }
            CreateAndRegisterPack(pack, files[i], versionToLoad);

            return; // we've got the one we need and loaded it so we can stop processing the list
        }
    }

    private static bool IsPackInBackgroundArea(string uri, int version)
    {
        // Get Path to background downloaded area
        string path = Path.Combine(Global.GetCachePath(), Path.GetFileName(uri));

        return CheckForFile(path, version, "_");
    }

    public static bool IsPackInCacheArea(string uri, int version)
    {
        // Get Path to background downloaded area
        string path = Path.Combine(Global.GetCachePath(), Path.GetFileName(uri));

        return CheckForFile(path, version);
    }

    /// <summary>
    /// Exact name match on prefix plus version. For example, prefix "_" and version 3 match only
    /// "_3".
    /// </summary>
    private static bool CheckForFile(string path, int version, string prefix = "")
    {
        if (Directory.Exists(path))
        {
            // If the Directory exists then check to see if the exact version specified matches an existing bundle

            string[] files = Directory.GetFiles(path);

            for (int i = 0; i < files.Length; ++i)
            {
                if (Path.GetFileName(files[i]) == prefix + version.ToString())
                {
                    return true;
                }

            }
        }

        return false;
    }

    private static void SaveBackground(string uri, int version, byte[] bytes)
    {
        string bundlePath = Path.GetFileName(uri);
        string cacheDirectory = Global.GetCachePath();

        cacheDirectory = Path.Combine(cacheDirectory, bundlePath);

        if (!Directory.Exists(cacheDirectory))
        {
            Global.Log("DLC: Creating Background Directory: " + cacheDirectory);
            Directory.CreateDirectory(cacheDirectory);
        }

        // From here the variable holds the file path, not a directory. An existing file for this
        // version is overwritten.
        cacheDirectory = Path.Combine(cacheDirectory, "_" + version.ToString());

        // we should perform a check on integrity but this should be sufficient for now
        File.WriteAllBytes(cacheDirectory, bytes);
        Global.Log("DLC: Pack: " + bundlePath + " version: " + version.ToString() + " backgrounded");
    }

    /// <summary>
    /// Returns true if any version of the pack is already loaded, without comparing it with
    /// version.
    /// </summary>
    public static bool CreateAndRegisterPack(DlcPack pack, string urlLocal, int version)
    {
        if (AssetLoader.IsBundleLoaded(pack.Id))
        {
            Global.Log("DLC: Pack is already registered " + pack.Id + " at url " + urlLocal);
            return true;                                    //relying on anyone calling this call to check that the new version is registered, so we return true here.
        }

        AssetBundle bundle = AssetBundle.LoadFromFile(urlLocal);

        // LoadFromFile returns null when the file is missing or is not a bundle.
        if (bundle == null)
        {
            Global.Log("DLC: Failed bundle CreateFromFile " + pack.Id + " at url " + urlLocal);
            return false;
        }

        Global.Log("DLC: Created and Registered " + pack.Id + " at url " + urlLocal);
        AssetLoader.BundleIndexLoaded(pack, bundle);
        // Throws if the id is still recorded while AssetLoader reports it unloaded.
        _loadedVersions.Add(pack.Id, version);

        return true;
    }

    private static bool LoadPackFromBundle(DlcPack pack, int version)
    {
        string url = Application.streamingAssetsPath + "/" + pack.Url.Replace("{Platform}", Global.GetPlatformName());
        return CreateAndRegisterPack(pack, url, version);
    }

    private static bool CheckCorrectVersion(string packName)
    {
        DlcPack newPack = GetPackFromIndex(packName, prepIndex);

        if (newPack == null)
        {
            return false;
        }

        if (!newPack.Released)
        {
            return false;
        }

        // Built-in packs count as correct without a file check.
        if (newPack.BuiltIn)
        {
            return true;
        }

        string url = GetPackPath(newPack);
        if (IsPackInBackgroundArea(url, newPack.Version))
        {
            return true;
        }

        if (IsPackInCacheArea(url, newPack.Version))
        {
            return true;
        }

        return false;
    }

    private static int GetVersionFromIndex(string packName, DlcIndex idx)
    {
        DlcPack newPack = GetPackFromIndex(packName, idx);

        if (newPack != null)
        {
            return newPack.Version;
        }

        // 0 when the pack is not in idx.
        return 0;
    }

    private static void DownloadBundleIndex()
    {
        Global.Log("Reached DownloadBundleIndex");
        // Parsed with no validity check, so a bad bundled index throws out of LoadPrepIndex.
        bundleIndex = new DlcIndex(Bootstrap.Instance.bundleIndex.text);
        bundleText = Bootstrap.Instance.bundleIndex.text;
    }

    private static IEnumerator DownloadCacheIndex()
    {
        // Cleared first so that a failed read or parse leaves no stale cache index.
        cacheIndex = null;

        string url = "file:///" + Path.Combine(Global.GetCachePath(), IndexName);

        using (WWW www = new WWW(url))
        {
            yield return www;

            if (www.error == null)
            {
                try
                {
                    cacheIndex = new DlcIndex(www.text);
                    cacheText = www.text;
                    Global.Log("DLC: IndexCached Stored");
                }
                catch (Exception ex)
                {
                    Global.Log("DLC: Cached prep index read error: " + ex.Message);
                }
            }
            else
            {
                Global.Log("DLC: Cached prep index not found: " + www.error);
            }
        }
    }

    /// <summary>
    /// Built-in packs and forced calls resolve under the local package path, all others under
    /// RemoteUrl. Both substitute the platform name for "{Platform}".
    /// </summary>
    public static string GetPackPath(DlcPack pack, bool forceToBundle = false)
    {
        if (pack.BuiltIn || forceToBundle)
        {
            return Global.GetPackagePath() + "/" + pack.Url.Replace("{Platform}", Global.GetPlatformName());
        }
        return RemoteUrl + "/" + pack.Url.Replace("{Platform}", Global.GetPlatformName());
    }

    /// <summary>
    /// Returns the highest local version, or 0 if there is none. It also sets pack.originalBundle,
    /// which is true only when the bundle's built-in copy beats the cache. For example, bundle v3
    /// with cache files "2", "5", "_6" gives 5 and false. With cache "2" alone it gives 3 and true.
    /// </summary>
    public static int GetLocalVersion(DlcPack pack)
    {
        int myCachedVersion = 0;

        pack.originalBundle = false;            // until pack is found to be built in original bundle

        // Check underlying original bundle first
        if (bundleIndex != null)
        {
            foreach (var bundledPack in bundleIndex.IndexPacks.Values)
            {
                if (bundledPack.Id == pack.Id)
                {
                    if (bundledPack.BuiltIn)
                    {
                        myCachedVersion = bundledPack.Version;
                        pack.originalBundle = true;
                    }
                    break;
                }
            }
        }

        // if the pack itself is yet released then return the version that was in the original bundle
        if (pack.BuiltIn) // _built in and not downloadable_
        {
            myCachedVersion = pack.Version;
            pack.originalBundle = false;
        }
        else
        {
            // check cache
            string url = GetPackPath(pack);
            string bundlePath = Path.GetFileName(url);
            string cacheDirectory = Path.Combine(Global.GetCachePath(), bundlePath);

            if (!Directory.Exists(cacheDirectory))
            {
                return myCachedVersion;
            }

            string[] files = Directory.GetFiles(cacheDirectory);
            for (int i = 0; i < files.Length; ++i)
            {
                string fileName = Path.GetFileName(files[i]);
                // Files starting with "_" are unflushed downloads and are not counted as local.
                if (fileName.Substring(0, 1) == "_")
                {
                    continue;
                }

                // Every other file name must be a plain integer, or Convert.ToInt32 throws.
                int version = Convert.ToInt32(fileName);
                if (version > myCachedVersion)
                {
                    myCachedVersion = version;
                    pack.originalBundle = false;
                }
            }
        }

        return myCachedVersion;
    }

    public static IEnumerator LoadBundlesByStageCo(MonoBehaviour script, int stage, BackgroundLoadCompleted loadCompletionDelegate, bool inGame)
    {
        Global.Log("\n\nDLC: Loading packs with priority: " + stage.ToString() + "\n");

        bool found = false;

        // Packs are handled one at a time, with a flush after each, so a later pack sees the
        // earlier one's results.
        foreach (var pack in prepIndex.IndexPacks.Values)
        {
            if (pack.Stage != stage)
            {
                Global.Log("DLC: " + pack.Id + " ignored by LoadPacks for Stage " + stage + " as pack is set to stage " + pack.Stage);
                continue;
            }

            // Always try to grab the latest version online to use next time, in case user hasn't updated
            yield return script.StartCoroutine(LoadAndUpdatePack(pack, inGame));
            FlushBackgroundToCache();
            found = true;
        }

        if (!found)
        {
            Global.Log("DLC: No Stage " + stage + " packs loaded");
        }

        if (loadCompletionDelegate != null)
        {
            // Called once, with null, whether or not any pack matched.
            loadCompletionDelegate(null);
        }
    }

    public static IEnumerator LoadTaggedBundlesCo(MonoBehaviour script, string tag, BackgroundLoadCompleted loadCompletionDelegate, bool inGame)
    {
        Global.Log("\n\nDLC: Loading packs with specific tag: " + tag.ToString() + "\n");

        bool found = false;

        foreach (var pack in prepIndex.IndexPacks.Values)
        {
            if (pack.Tag != tag)
            {
                continue;
            }

            // Always try to grab the latest version online to use next time, in case user hasn't updated
            yield return script.StartCoroutine(LoadAndUpdatePack(pack, inGame));
            FlushBackgroundToCache();

            if (loadCompletionDelegate != null)
            {
                // Called once per matching pack, after its flush.
                loadCompletionDelegate(pack);
            }

            found = true;
        }

        if (!found)
        {
            Global.Log("DLC: No Tag " + tag + " packs loaded");
        }
    }

    public static IEnumerator LoadBundleByIdCo(MonoBehaviour script, string id, BackgroundLoadCompleted loadCompletionDelegate, bool inGame)
    {
        bool found = false;

        foreach (var pack in prepIndex.IndexPacks.Values)
        {
            if (pack.Id != id)
            {
                continue;
            }

            yield return script.StartCoroutine(LoadAndUpdatePack(pack, inGame));

            // Only flush if a netowkr error hasn't occured previously in LoadAndUpdatePack
            PackStatus l_ps = GetPackStatus(pack.Id);
            // A pack that ended NOT_AVAILABLE is not flushed.
            if (l_ps.Status != PACK_STATUS.NOT_AVAILABLE)
            {
                FlushBackgroundToCache();
            }

            if (loadCompletionDelegate != null)
            {
                loadCompletionDelegate(pack);
            }

            found = true;
        }

        if (!found)
        {
            Debug.Log("DLC: No Id " + id + " found");
        }
    }

    public static DlcPack GetPack(string id)
    {
        // Uses the committed index, not the prep index.
        return index.GetPack(id);
    }

    public static DlcPack GetPackFromIndex(string id, DlcIndex idx)
    {
        return idx.GetPack(id);
    }

    public static float GetPercentLoaded()
    {
        if (activeDownloads.Count == 0)
        {
            // 1 means nothing is downloading.
            return 1;
        }

        // Reports only the oldest active download.
        return activeDownloads[0].www.progress;
    }

    public static float GetPercentLoaded(string packId)
    {
        for (int i = 0; i < activeDownloads.Count; ++i)
        {
            if (activeDownloads[i].id == packId)
            {
                return activeDownloads[i].www.progress;
            }
        }

        // -1 distinguishes "not downloading" from a download at 0 progress.
        return -1;
    }

    public static bool IsRegistered(DlcPack pack, int version = 0)
    {
        return IsRegistered(pack.Id, version);
    }

    public static bool IsRegistered(string packId, int version = 0)
    {
        if (!_loadedVersions.ContainsKey(packId))
        {
            return false;
        }

        // Version 0 means any registered version.
        if (version == 0)
        {
            return true;
        }
        else
        {
            return _loadedVersions[packId] == version;
        }
    }

    public static bool IsPackLoading(DlcPack pack)
    {
        foreach (var download in activeDownloads)
        {
            if (download.id == pack.Id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when the pack is registered and is released in the committed index.
    /// </summary>
    public static bool IsPackLoadedAndVisible(string packId)
    {
        if (_loadedVersions.ContainsKey(packId) == false)          // Registration is required to make LoadAssetBundle work
        {
            return false;
        }

        DlcPack dlcPack = GetPack(packId);

        if (dlcPack == null)
        {
            return false;
        }

        return dlcPack.Released;
    }

    // This method functions in an opposite way to registration and may require a reload later. If you need to know if it is loaded then talk to team first.
    public static bool UnloadPack(DlcPack pack) // kept in dlc just in case it's needed later
    {
        if (!Global.usingAssetBundles)
        {
            return false;
        }

        if (!AssetLoader.IsBundleLoaded(pack.Id))
        {
            return false;
        }

        // Both AssetLoader and _loadedVersions are cleared, so the pack can be registered again.
        AssetLoader.UnloadBundleIndex(pack);

        _loadedVersions.Remove(pack.Id);
        return true;
    }

    public static string[] GetBundleIDs()
    {
        List<string> ids = new List<string>();
        foreach (var loadedVersion in _loadedVersions)
        {
            ids.Add(loadedVersion.Key);
        }

        // Order follows Dictionary enumeration, which is not guaranteed.
        return ids.ToArray();
    }

    private static void SetLoadingState(DlcPack pack)
    {
    }

}
