// A trick: its name key, the points it adds to a combo and its child index in the TRICKS popup.
public class GestureDefinition
{
    public string name;
    public int amount;
    public int popup_index;

    public GestureDefinition(string name, int amount, int popup_index)
    {
        this.name = name;
        this.amount = amount;
        this.popup_index = popup_index;
    }
}
