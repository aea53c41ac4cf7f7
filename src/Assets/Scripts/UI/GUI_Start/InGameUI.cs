/*
 * Keeps a single InGameUI alive across scene loads and hides the main menu whenever it is enabled.
 */
using UnityEngine;

public class InGameUI : MonoBehaviour
{
    private static InGameUI m_instance;

    public static InGameUI Instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        Utility.Log("InGameUI", "Starting InGameUI");
        if (!m_instance)
        {
            DontDestroyOnLoad(this);
            m_instance = this;
        }
        else
        {
            // Destroy(this) removes only the duplicate component, not its GameObject.
            Destroy(this);
        }
    }

    public void OnEnable()
    {
        MainMenu.Instance.Hide();
    }
}
