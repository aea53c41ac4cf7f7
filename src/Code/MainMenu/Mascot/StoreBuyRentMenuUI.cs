/*
 * Dialog for a mascot entrance item that is bought with crowns or rented through a rewarded video.
 * ShowMenu fills in the title and price and shows the affordable buy option only when the balance
 * covers the price. BuyPressed deducts the price, creates the entrance item, refreshes and saves,
 * logs the spend and closes. A shortfall routes to the need-crowns prompt. RentPressed hands the
 * item to the main menu's rewarded video and pops this dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Store;

public class StoreBuyRentMenuUI : MonoBehaviour 
{
	public static StoreBuyRentMenuUI instance;
	public Text heading;
	public Text crownPrice;

	public GameObject buyAffordable;

	private Item item;
	private Menu menu;


	public StoreBuyRentMenuUI()
	{
		instance = this;
	}

	public void Start()
	{
		menu = GetComponent<Menu>();
	}

	public void BuyPressed()
	{
		int crownBalance = Profile.activeProfile.CrownsCurrency;
		// A price equal to the balance is accepted; anything higher closes this dialog and opens
		// the need-crowns prompt.
		if(crownBalance - this.item.selectData.buyPrice >= 0)
		{
			Profile.activeProfile.CrownsCurrency -= this.item.selectData.buyPrice;

			// For example, id 3 creates "mascot_entrance_3_buy", and the same string is logged as
			// ExchangedFor.
			Profile.activeProfile.CreateItem("mascot_entrance_" + this.item.selectData.id + "_buy", 1);
			
			MainMenu.Instance.RefreshAllItemStates();
			MainMenu.Instance.SelectItem(this.item);
			Profile.activeProfile.Save();
			MainMenu.Instance.RefreshCrownCount();
			this.item.ShowJustUnlocked();
			
			AudioManager.PlaySound("menu_item_buy");

			AnalyticEvent crownBalanceEvent = new AnalyticEvent("Currency Spent");
			
			crownBalanceEvent.AddString("CurrencyType",		"Crowns");
			crownBalanceEvent.AddInt("Amount",				item.selectData.buyPrice);
			crownBalanceEvent.AddString("ExchangedFor",		"mascot_entrance_" + this.item.selectData.id + "_buy");
			crownBalanceEvent.AddInt("Balance",				Profile.activeProfile.CrownsCurrency);
			crownBalanceEvent.AddInt("PlayTime",			(int)Bootstrap.Instance.TimeSinceBoot());
			crownBalanceEvent.AddInt("ov:Gained",			Profile.activeProfile.CrownsEarned);
			crownBalanceEvent.AddInt("ov:Spent",			Profile.activeProfile.CrownsSpent);
			
			Global.AddCommonSegmentationParameters(crownBalanceEvent);
			
			crownBalanceEvent.Send();

			ClosePressed();
		}
		else
		{
			ClosePressed();
			StoreNeedCrownsMenuUI.instance.ShowMenu();
		}
	}

	public void RentPressed()
	{
		// The video is requested with the "DefaultRewardedVideo" placement before this dialog is
		// popped.
		MainMenu.Instance.ShowRewardVideo(item, "DefaultRewardedVideo");

        if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}

	public void ClosePressed()
	{
		if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}

	public void ShowMenu(Item newItem)
	{
		this.item = newItem;
		heading.text = item.Title;
		crownPrice.text = "" + item.selectData.buyPrice;

		// Reset to hidden on every open so that a stale state from an earlier item never shows;
		// for example, a price of 200 with a balance of 200 shows it.
		buyAffordable.SetActive(false);
		if(newItem.selectData.buyPrice <= Profile.activeProfile.CrownsCurrency)
		{
			buyAffordable.SetActive(true);
		}

		MenuManager.Instance.PushMenu(menu);
	}
}
