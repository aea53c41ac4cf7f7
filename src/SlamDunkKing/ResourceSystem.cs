/*
 * Loads image files, or bytes the caller supplies, into Texture2D objects, each wrapped in a
 * Material of a named shader, and tracks them as reference-counted Res records in one list. A load
 * matching a live record's group and path shares that record; otherwise a free reusable record in
 * the group is refilled or a new one is made. Callers keep a record's uniqueId as a handle for
 * UnloadTexture, GetRefCount and GetMaterial, or drop whole groups at once. The list is created in
 * Start, so no call may come before that. Low-spec devices keep textures at half size.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class ResourceSystem : MonoBehaviour 
{
    public class Res
    {
        /// <summary>
        /// A new record starts with one reference for its creator. The static counter starts at 1,
        /// so 0 is never a real handle and the lookups treat it as "none".
        /// </summary>
        public Res(string a_group) 
        { 
            refCount = 1; 
            groupId = a_group;
            uniqueId = ++resCount;
            singleMemoryUse = 0;
        }

        public Material mat;
        public Texture2D tex;
        public string filePath;
        public string shortFilePath;
        public string groupId;
        public int uniqueId;
        public int refCount;
        /// <summary>
        /// Estimated bytes for the texture, computed at the end of LoadTexture.
        /// </summary>
        public int singleMemoryUse;
        /// <summary>
        /// A reusable record stays in the list at refCount 0, and the next load in its group
        /// refills it.
        /// </summary>
        public bool reuse;
        public bool mips;
        public bool alpha;
    }

    private List<Res> resources;
    private static int resCount = 0;
    public static ResourceSystem Instance = null;
    /// <summary>
    /// Bit flags that can be combined, for example Flags_Alpha | Flags_Mips = 3.
    /// </summary>
    public const int Flags_Alpha = 1;
    public const int Flags_Mips = 2;
    public const int Flags_Readable = 4;
    public const int Flags_NoReduction = 8;

	void Awake() 
	{
		// Only the first instance survives scene changes; a later one removes just its own
		// component.
		if (!Instance) 
		{
			DontDestroyOnLoad(this);
			Instance = this;                
		}
		else 
		{
			Destroy(this);                
		}
	}

    void Start()
    {
        // Any method that walks resources throws if it is called before this runs.
        resources = new List<Res>();
    }

    /// <summary>
    /// The coroutine has no yield before it assigns the material, so the load finishes before this
    /// call returns. The caller gets no handle, so these textures are released only through the
    /// group dump methods.
    /// </summary>
    public void LoadTexture(string a_group, string a_filePath, ref Image a_image, bool a_reuse, int a_flags = 0, byte[] a_bytes = null)
    {
        StartCoroutine(BackgroundLoad(a_group, a_filePath, a_image, a_reuse, a_flags, a_bytes));
    }

    private IEnumerator BackgroundLoad(string a_group, string a_filePath, Image a_image, bool a_reuse, int a_flags = 0, byte[] a_bytes = null)
    {
        Res res = null;

        // Uses the built-in UI/Unlit/Detail shader; on failure the image keeps its current
        // material.
        if (!LoadTexture(a_group, a_filePath, out res, "UI/Unlit/Detail", a_reuse, a_flags, a_bytes))
        {
            yield break;
        }
        
        a_image.material = res.mat;
    }

    public void DumpResourcesWithGroup(string a_group, bool flush = true)
    {
        bool flushIt = false;

        // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        int i = resources.Count;
        while (i-- > 0)
        {
            Res r = resources[i];
            // Matches the group exactly and destroys records whatever their refCount or reuse
            // flag.
            if (r.groupId.CompareTo(a_group) == 0)
            {
                DestroyResource(ref r);
                resources.RemoveAt(i);
                flushIt = true;
            }
        }

        // UnloadUnusedAssets runs only when something was removed and the caller asked for a
        // flush.
        if (flushIt && flush)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    public void DumpResourcesWithGroupContains(string a_group, bool flush = true)
    {
        bool flushIt = false;

        
        int i = resources.Count;
        while (i-- > 0)
        {
            Res r = resources[i];
            // Matches any group containing the text, so "Menu" drops both "MainMenu" and "Menu_2".
            if (r.groupId.Contains(a_group))
            {
                DestroyResource(ref r);
                resources.RemoveAt(i);
                flushIt = true;
            }
        }

        if (flushIt && flush)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    private void DestroyResource(ref Res r)
    {
        // After LoadTexture the material's main texture is normally tex itself. The record's
        // refCount is zeroed so it no longer counts as live.
        if (r.mat != null)
        {
            Destroy(r.mat.mainTexture);
            Destroy(r.mat);
            r.mat = null;
        }
        if (r.tex != null)
        {
            Destroy(r.tex);
            r.tex = null;
        }
        r.refCount = 0;
    }

    /// <summary>
    /// Clears the caller's handle in every path, so the same variable cannot release twice. It
    /// returns true only when the record was destroyed and removed. For example, with two loads the
    /// first release gives refCount 1 and false, and the second destroys the record and returns
    /// true.
    /// </summary>
    public bool UnloadTexture(ref int a_handle)
    {
        if (a_handle == 0)
        {
            return false;
        }

        int i = resources.Count;
        while (i-- > 0)
        {
            Res r = resources[i];
            if (r.uniqueId == a_handle)
            {
                bool removed = ReduceRefCount(ref r);
                if (removed)
                {
                    resources.RemoveAt(i);
                    Resources.UnloadUnusedAssets();
                }
                a_handle = 0;
                return removed;
            }
        }

        a_handle = 0;
        return false;
    }

    /// <summary>
    /// Linear search by handle; an unknown handle gives 0.
    /// </summary>
    public int GetRefCount(ref int a_handle)
    {
        if (a_handle == 0)
        {
            return 0;
        }

        int i = resources.Count;
        while (i-- > 0)
        {
            Res r = resources[i];
            if (r.uniqueId == a_handle)
            {
                return r.refCount;
            }
        }

        return 0;
    }

    public Material GetMaterial(int a_handle)
    {
        if (a_handle == 0)
        {
            return null;
        }

        int i = resources.Count;
        while (i-- > 0)
        {
            Res r = resources[i];
            if (r.uniqueId == a_handle)
            {
                return r.mat;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true only when the count reaches zero and the texture is destroyed. Reusable records
    /// keep their texture at zero unless a_force is set.
    /// </summary>
    private bool ReduceRefCount(ref Res r, bool a_force = false)
    {
        if (r.refCount == 0)
        {
            return false;
        }

        r.refCount--;
        if (r.refCount != 0)
        {
            return false;
        }

        if (!a_force && r.reuse)
        {            
            return false;
        }

        DestroyResource(ref r);
        return true;
    }

    private void RegisterAtlas(string a_atlasName)
    {
    }

    /// <summary>
    /// Returns a record with one more reference for the caller, or false with nothing added to the
    /// list.
    /// </summary>
    public bool LoadTexture(string a_group, string a_filePath, out Res a_res, string a_shader, bool a_reuse, int flags = 0, byte[] bytes = null)
    {
        foreach (Res r in resources)
        {
            // Only live records are shared. A free reusable record with the same path is not
            // matched here and is reloaded below.
            if (r.refCount != 0 && r.filePath.CompareTo(a_filePath) == 0 && r.groupId.CompareTo(a_group) == 0)
            {
                a_res = r;
                a_res.refCount++;
                return true;
            }
        }

        // When bytes are supplied the file is not read, but a_filePath still identifies the record
        // for sharing.
        byte[] fileData = bytes;
        if (bytes == null)
        {
            bool failed = false;
            try
            {
                fileData = File.ReadAllBytes(a_filePath);
            }
            catch
            {
                failed = true;
            }
            if (fileData == null)
            {
                failed = true;
            }

            if (failed)
            {
                a_res = null;
                return false;
            }
        }

        bool readable = ((flags & Flags_Readable) == Flags_Readable) ? true : false;
        bool mips = ((flags & Flags_Mips) == Flags_Mips) ? true : false;
        bool alpha = ((flags & Flags_Alpha) == Flags_Alpha) ? true : false;

        Res freeRes = null;       
        // Takes the first free reusable record of the same group, whatever file it held before.
        for (int i = 0; i < resources.Count; i++)
        {
            Res r = resources[i];
            if (r.refCount == 0 && r.reuse && r.groupId == a_group)
            {
                freeRes = r;
                break;
            }
        }
        
        bool lowSpec = Global.Spec.LowSpec;
        // Flags_NoReduction keeps full size even on low-spec devices.
        bool noReduction = ((flags & Flags_NoReduction) == Flags_NoReduction) ? true : false;
        if (noReduction)
        {
            lowSpec = false;
        }

        TextureFormat format;
        if (alpha)
        {
            format = TextureFormat.RGBA32;
        }
        else
        {
            format = TextureFormat.RGB24;
        }

        if (freeRes == null)
        {
            a_res = new Res(a_group);
            a_res.reuse = a_reuse;
            a_res.mips = mips;
            a_res.alpha = alpha;

            bool leaveCPUTexture = readable;
            // The half-size copy below reads mip level 1 from the CPU, so low spec forces mips and
            // a readable texture.
            if (lowSpec)
            {
                mips = true;
                leaveCPUTexture = true; // This has to be true to be able to read the bytes from it
            }

            // A 2x2 placeholder; LoadImage replaces its size with the image's.
            a_res.tex = new Texture2D(2, 2, format, mips);
            if (a_res.tex == null)
            {
                return false;
            }
            a_res.tex.Apply(false, !leaveCPUTexture);
            a_res.tex.wrapMode = TextureWrapMode.Clamp;
            a_res.tex.filterMode = FilterMode.Bilinear;
            a_res.mat = new Material(Shader.Find(a_shader));
            a_res.mat.name = a_group + ": " + a_filePath;
            if (a_res.mat == null)
            {
                a_res.tex = null;
                return false;
            }
        } 
        else 
        {
            a_res = freeRes;
        }

        bool worked;

        // Low spec always starts from a fresh readable, mipmapped texture, even for a reused
        // record.
        if (lowSpec)
        {
            if (a_res.tex != null)
            {
                Destroy(a_res.tex);
            }

            a_res.tex = new Texture2D(2, 2, format, true);
            if (a_res.tex == null)
            {
                return false;
            }
            a_res.tex.Apply(false, false);
            a_res.tex.wrapMode = TextureWrapMode.Clamp;
            a_res.tex.filterMode = FilterMode.Bilinear;
            worked = a_res.tex.LoadImage(fileData, false);            
        }
        else
        {
            worked = a_res.tex.LoadImage(fileData);
        }

        // A new record is destroyed on failure; a reused record is left in the list as it was.
        if (!worked)
        {
            Debug.Log("ERROR: Problem loading texture " + a_filePath);
            if (freeRes == null) { DestroyResource(ref a_res); }
            return false;
        }

        // An image that decodes to 8x8 is treated as a failed load.
        if (a_res.tex.width == 8 && a_res.tex.height == 8)
        {
            if (freeRes == null) { DestroyResource(ref a_res); }
            return false;
        }

        if (lowSpec)
        {            
            // Mip level 1 halves each side. For example, 1024x512 gives 512x256 pixels and a
            // 512x256 texture without mips.
            int divider = 1;
            int dimDivider = 1 << divider;

            int width = a_res.tex.width / dimDivider;
            int height = a_res.tex.height / dimDivider;

            Color32[] pixels = a_res.tex.GetPixels32(divider);

            mips = false;
            Destroy(a_res.tex);

            // The format is chosen from the path, with alpha only for png files.
            if (a_filePath.ToLower().Contains(".png"))
            {
                format = TextureFormat.RGBA32;
            }
            else
            {
                format = TextureFormat.RGB24;
            }

            a_res.tex = new Texture2D(width, height, format, mips);
            a_res.tex.SetPixels32(0, 0, width, height, pixels);
            a_res.tex.Apply(false, !readable);
            a_res.tex.wrapMode = TextureWrapMode.Clamp;
        }

        a_res.mat.SetTexture("_MainTex", a_res.tex);
        // Width × height × 3 bytes, plus 1 byte with alpha, times 1.333 with mips. For example,
        // 512x256 RGB with mips gives 131072 × 3 × 1.333 ≈ 524156.
        float memoryUse = a_res.tex.width * a_res.tex.height;
        float bpp = 3;
        if (alpha) { bpp += 1; }
        memoryUse *= bpp;
        if (mips) { memoryUse *= 1.333f;  }
        a_res.singleMemoryUse = (int)memoryUse;

        //need to get the relevant part of the directory string from Cache to end 
        int ind = a_filePath.IndexOf("Cache");
        // Keeps the path from the first "Cache" on, so "/data/Cache/img/a.png" becomes
        // "Cache/img/a.png".
        if (ind != -1)
        {
            a_res.shortFilePath = a_filePath.Substring(ind);
        }
        else
        {
            a_res.shortFilePath = a_filePath;
        }

        a_res.filePath = a_filePath;
        // A new record already holds its creator's reference; a reused record goes from 0 to 1.
        if (freeRes == null)
        {
            resources.Add(a_res);
        }
        else
        {
            freeRes.refCount++;
        }

        return true;
    }
}
