/*
 * Prompt shown when the player lacks crowns; its buy button pops the prompt, if topmost, before
 * opening the crown store, so the store is pushed in its place.
 */
using UnityEngine;

public class StoreNeedCrownsMenuUI : MonoBehaviour 
{
	public static StoreNeedCrownsMenuUI instance;

	private Item item;
	private Menu menu;

	public StoreNeedCrownsMenuUI()
	{
		instance = this;
	}

	public void Start()
	{
		menu = GetComponent<Menu>();
	}

	public void BuyCrownsPressed()
	{
		if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}

		StoreBuyCrownsMenuUI.instance.ShowMenu();
	}

	public void ClosePressed()
	{
		if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}

	public void ShowMenu()
	{
		MenuManager.Instance.PushMenu(menu);
	}
}
