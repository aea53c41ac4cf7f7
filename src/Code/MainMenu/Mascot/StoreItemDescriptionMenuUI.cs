/*
 * Popup that displays a given heading and description, pushes itself onto the menu stack and, on
 * close, pops only while it is topmost.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreItemDescriptionMenuUI : MonoBehaviour 
{
	public static StoreItemDescriptionMenuUI instance;

	public Text heading;
	public Text description;

	private Menu menu;

	public StoreItemDescriptionMenuUI()
	{
		instance = this;
	}

	public void Start()
	{
		menu = GetComponent<Menu>();
	}

	public void ClosePressed()
	{
		if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}
	
	public void ShowMenu(string _heading, string _description)
	{
		heading.text = _heading;
		description.text = _description;
		MenuManager.Instance.PushMenu(menu);
	}
}
