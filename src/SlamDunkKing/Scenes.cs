/*
 * Loads scenes additively and tracks each by name, then finishes setup and teardown from Update
 * once the scene's root object exists. A scene counts as set up when GameObject.Find returns an
 * object named after the scene, and that object is translated through Localization. DumpScene and
 * ReloadScene only flag a scene: the dump happens in a later Update, and a queued reload starts
 * after the dump has removed the name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class Scenes : MonoBehaviour 
{
    /// <summary>
    /// An entry exists from the load request until its dump completes, so IsLoaded is true while
    /// the scene is still loading.
    /// </summary>
    private Dictionary<string, Scene> loadedScenes = new Dictionary<string, Scene>();
    /// <summary>
    /// Names to load again once their current copy has been dumped.
    /// </summary>
    private List<string> reloadScenes = new List<string>();
    
    private class Scene
    {
        public string sceneName;
        public GameObject baseGameObject;
        /// <summary>
        /// Acted on only after baseGameObject has been found, so a scene flagged mid-load is dumped
        /// once it finishes loading.
        /// </summary>
        public bool killScene;

        public Scene(string a_sceneName)
        {
            sceneName = a_sceneName;
            baseGameObject = null;
            killScene = false;
        }
    }
    
    void Update()
    {
        // Runs first, so a dump finished this frame lets a queued reload start in the same frame;
        // the backwards loop keeps RemoveAt from skipping entries.
        InitialiseLoadedScenes();

        for(int i = reloadScenes.Count - 1; i >= 0; i--)
        {
            if(!IsLoaded(reloadScenes[i]))
            {
                LoadScene(reloadScenes[i]);
                reloadScenes.RemoveAt(i);
            }
        }
    }

    public void LoadScene(string a_sceneName)
    {
        Utility.Log("Scenes", "Started Load of Scene " + a_sceneName);
        SceneManager.LoadSceneAsync(a_sceneName, LoadSceneMode.Additive);
        // Dictionary.Add throws if the name is already tracked, so a scene must be dumped before
        // it is loaded again.
        loadedScenes.Add(a_sceneName, new Scene(a_sceneName));
    }

    public bool DumpScene(string a_sceneName)
    {
        Utility.Log("Scenes", "Triggered dump of Scene " + a_sceneName);
        if (!loadedScenes.ContainsKey(a_sceneName))
        {
            return false;
        }
        loadedScenes[a_sceneName].killScene = true;

        return true;
    }

    public bool ReloadScene(string a_sceneName)
    {
        Utility.Log("Scenes", "Triggered reload of Scene " + a_sceneName);
        if (!loadedScenes.ContainsKey(a_sceneName))
        {
            return false;
        }
        loadedScenes[a_sceneName].killScene = true;

        reloadScenes.Add(a_sceneName);

        return true;
    }

    public bool IsLoaded(string a_sceneName)
    {
        return loadedScenes.ContainsKey(a_sceneName);
    }

    public GameObject GetBaseObject(string a_sceneName)
    {
        if(!loadedScenes.ContainsKey(a_sceneName))
        {
            return null;
        }

        return loadedScenes[a_sceneName].baseGameObject;
    }

    public void InitialiseLoadedScenes()
    {
        string killScene = string.Empty;

        // At most one scene is dumped per call. If several are flagged, the last one met is taken
        // and the rest wait for later frames.
        foreach(Scene loadedScene in loadedScenes.Values)
        {
            if(loadedScene.baseGameObject == null)
            {
                loadedScene.baseGameObject = GameObject.Find(loadedScene.sceneName);

                if (loadedScene.baseGameObject != null)
                {
                    Localization.Instance.Translate(loadedScene.sceneName, loadedScene.baseGameObject);
                    Utility.Log("Scenes", "Initialisation of Scene " + loadedScene.sceneName + " complete");
                }
            }
            else if(loadedScene.killScene)
            {
                killScene = loadedScene.sceneName;
            }
        }

        // Removal happens after the loop, because changing the dictionary inside foreach would
        // throw.
        if (!string.IsNullOrEmpty(killScene))
        {
            Utility.Log("Scenes", "Dump Complete for Scene " + killScene);
            Destroy(loadedScenes[killScene].baseGameObject);
            loadedScenes.Remove(killScene);
            SceneManager.UnloadScene(killScene);
            Resources.UnloadUnusedAssets();
        }
    }
}
