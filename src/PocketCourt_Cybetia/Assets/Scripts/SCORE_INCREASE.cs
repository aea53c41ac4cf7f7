// Points waiting to be added to the HUD score once their time runs out.
public class SCORE_INCREASE
{
	public int value;
	public float time;

	public SCORE_INCREASE(int value, float time)
	{
		this.value = value;
		this.time = time;
	}
}
