using System.Collections.Generic;
using UnityEngine;

// Registry of the loaded DLC asset bundles; assets are built in code (Prefabs) or blank placeholders.
public static class AssetLoader
{
    private static Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

    public static bool IsBundleLoaded(string a_packId)
    {
        return bundles.ContainsKey(a_packId);
    }

    public static void BundleIndexLoaded(DlcPack a_pack, AssetBundle a_bundle)
    {
        bundles[a_pack.Id] = a_bundle;
    }

    public static void UnloadBundleIndex(DlcPack a_pack)
    {
        bundles.Remove(a_pack.Id);
    }

    public static AssetBundle GetBundle(string a_id)
    {
        AssetBundle bundle;
        bundles.TryGetValue(a_id, out bundle);
        return bundle;
    }

    public static T Load<T>(AssetBundle a_bundle, string a_assetPath) where T : Object
    {
        if (typeof(T) == typeof(GameObject))
        {
            return Prefabs.Get(a_assetPath) as T;
        }
        return new Texture2D(2, 2, TextureFormat.RGBA32, false) as T;
    }
}
