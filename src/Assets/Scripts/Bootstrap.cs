using System.Collections;
using UnityEngine;
using MelriLor.Store;

// The first object of the game: loads the profile, the localisation, the DLC packs and the store, then shows the main menu.
public class Bootstrap : MonoBehaviour
{
    public static Bootstrap Instance;

    public Camera cameraUI;
    public GameObject mainMenu;
    public TextAsset bundleIndex;
    public TextAsset bundleLocConfig;
    public Texture2D androidSaveGameTexture;

    public bool IsColdBoot = true;
    public float StartTime;

    public Scenes SceneManager { get; private set; }

    bool profileLoaded = false;

    void Awake()
    {
        Instance = this;
        SceneManager = gameObject.AddComponent<Scenes>();

        bundleIndex = Resources.Load<TextAsset>(Dlc.IndexName);
        bundleLocConfig = Resources.Load<TextAsset>(Global.prefix + "localization.xml");
        Dlc.RemoteUrl = Global.GetS3Path();
        StartTime = Time.time;
    }

    void Start()
    {
        StartCoroutine(Boot());
    }

    IEnumerator Boot()
    {
        LoadProfile(ProfileInstance.fileName);

        yield return StartCoroutine(Localization.Instance.LoadLocConfig(this));
        yield return StartCoroutine(Dlc.LoadPrepIndex(this));
        yield return StartCoroutine(Localization.Instance.LoadLocConfigS3(this));
        yield return StartCoroutine(Dlc.LoadBundlesByStageCo(this, 0, null, false));

        StoreManager.Instance.Initialise();

        Localization.Instance.Translate(gameObject.name, gameObject);   // the menu scene, whose root holds Bootstrap
        mainMenu.SetActive(true);
    }

    public void LoadProfile(string fileName)
    {
        if (profileLoaded) return;  // Profile's static constructor calls back here
        profileLoaded = true;

        Profile.activeProfile = new ProfileInstance();
        Profile.activeProfile.LoadLocal();
    }

    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public float TimeSinceBoot()
    {
        return Time.time - StartTime;
    }
}
