/*
 * Holds the label, icon, button and hole references for one trick row, which TrickBibleUI fills
 * in.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrickBibleTrickUI : MonoBehaviour
{
	public Text							text;
	public Image						icon;
	public Button						button;
	public Image						hole;

	void Start()
	{

	}

	void Update()
	{
	}
}
