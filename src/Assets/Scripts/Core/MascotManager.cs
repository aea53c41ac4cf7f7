// The mascot chosen for the game, and the uses left on a rented one.
public class MascotManager
{
    public static MascotManager instance = new MascotManager();

    string item = string.Empty;

    public void SelectMascot(string mascot_item)
    {
        item = mascot_item;
    }

    public bool CanUseMascot()
    {
        return Profile.activeProfile.GetItemCount(item + "_buy") > 0 || Profile.activeProfile.GetItemCount(item + "_rent") > 0;
    }

    public void UseMascot(int uses)
    {
        if (Profile.activeProfile.GetItemCount(item + "_buy") == 0)
        {
            Profile.activeProfile.ModifyItem(item + "_rent", -uses);
        }
    }
}
