/*
 * Shows or hides the loading-screen panel, and when it is shown, fills the heading with the active
 * profile's rank.
 */
using UnityEngine;

public class LoadingScreenTrickBible : MonoBehaviour
{
    public UnityEngine.UI.Text rankHeading;
    public Transform trickContainer;

    public static LoadingScreenTrickBible instance;
    public LoadingScreenTrickBible()
    {
        instance = this;
    }

    public void Show(bool show)
    {
        this.gameObject.SetActive(show);

        if (show)
        {
            int rank = (int)(Profile.activeProfile.GetRank());
            // The rank is zero-based, so it is shown plus one. Rank 2 displays as 3 and uses the
            // RESULT_RANK2 translation.
            rankHeading.text = Localization.Instance.Translate("LOAD_CURRENT_RANK") + (rank + 1) + ":" + Localization.Instance.Translate("RESULT_RANK" + rank);
        }
    }
}
