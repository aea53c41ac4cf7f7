// An end-of-game bonus: its name on the results screen and the points it awards.
public class Bonus
{
    public string name;
    public int amount;

    public Bonus(string name, int amount)
    {
        this.name = name;
        this.amount = amount;
    }
}
