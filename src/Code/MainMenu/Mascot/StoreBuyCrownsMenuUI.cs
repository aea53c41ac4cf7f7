/*
 * Lists consumable store products as crown packs and marks the pack that gives the most crowns per
 * unit of price as the best deal. ShowMenu subscribes to StoreManager's static purchase events,
 * resets to Main, rebuilds the rows and pushes the menu. Each row's button calls
 * BuyPressedForItem, which switches to the waiting view and starts the purchase. PurchaseSucceeded
 * or PurchaseFailed then returns the panel to Main. ClosePressed removes the subscriptions and
 * pops the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Store;

public class StoreBuyCrownsMenuUI : MonoBehaviour 
{
	/// <summary>
	/// Assigned in the constructor, so it refers to the most recently constructed component; crown
	/// rows reach the menu through it.
	/// </summary>
	public static StoreBuyCrownsMenuUI instance;

	public GameObject itemPrefab;

	public Transform itemContainer;

	public GameObject waitingContainer;

	public GameObject closeButton;

	public Text heading;

	private State state = State.Main;

	/// <summary>
	/// Main shows the rows and the close button; WaitingForPurchaseResponse hides both and shows
	/// the waiting container until a purchase event arrives.
	/// </summary>
	public enum State
	{
		Main,
		WaitingForPurchaseResponse
	}

	private Menu menu;

	/// <summary>
	/// Filled by Populate and emptied by CleanUp, so reopening the menu does not duplicate rows.
	/// </summary>
	List<StoreCrownsPurchaseItemUI> items = new List<StoreCrownsPurchaseItemUI>();

	public StoreBuyCrownsMenuUI()
	{
		instance = this;
	}

	public void Start()
	{
		menu = GetComponent<Menu>();
	}

	public void ClosePressed()
	{
		StoreManager.PurchaseSucceeded -= PurchaseSucceeded;
		StoreManager.PurchaseFailed -= PurchaseFailed;

		// Pops only while this menu is on top, so closing while another menu covers it leaves the
		// stack unchanged.
		if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}

	public void ShowMenu()
	{
		// Each += adds one more handler call, so every ShowMenu should be matched by a
		// ClosePressed that removes it.
		StoreManager.PurchaseSucceeded +=PurchaseSucceeded;
		StoreManager.PurchaseFailed +=PurchaseFailed;
			
		SetState(State.Main);

		// Old rows are destroyed before Populate runs, so the list reflects only the current
		// catalogue.
		CleanUp ();
		Populate();

		MenuManager.Instance.PushMenu(menu);
	}

	void SetState(State _state)
	{
		this.state = _state;
		switch (this.state)
		{
		case State.Main:
			closeButton.SetActive(true);
			waitingContainer.SetActive(false);
			itemContainer.gameObject.SetActive(true);
			
			heading.text = Localization.Instance.Translate("STORE_STATE_HDRGETCROWNS");
			break;
		case State.WaitingForPurchaseResponse:
			closeButton.SetActive(false);
			waitingContainer.SetActive(true);
			itemContainer.gameObject.SetActive(false);
			heading.text = Localization.Instance.Translate("STORE_WAIT_TXT");
			break;
		}
	}

	void Populate()
	{
		StoreCrownsPurchaseItemUI ideal = null;
		// Starting at 0 means a pack is marked only if its ratio is above zero.
		float highest = 0;

		foreach(StoreProduct product in StoreManager.Instance.Catalogue.Products)
		{
			if(product.Consumable)
			{
				GameObject gameObject = Instantiate(itemPrefab);
				StoreCrownsPurchaseItemUI ui = gameObject.GetComponent<StoreCrownsPurchaseItemUI>();
				ui.product = product;
				ui.bestDeal.SetActive(false);

				string crownCountRegularString = "0";
				// If count_regular does not parse as an int below, the row still shows but takes
				// no part in choosing the best deal.
				product.Properties.TryGetValue("count_regular", out crownCountRegularString);
				ui.crownValue.text = crownCountRegularString;
				if(product.PurchaseInformation.Pricing != null)
				{
					ui.realPrice.text = product.PurchaseInformation.Pricing.GetLocalisedPrice();
					float price = decimal.ToSingle( product.PurchaseInformation.Pricing.GetPrice() );

					// A zero price is skipped so that a free product cannot win with an infinite
					// ratio.
					if(price != 0)
					{
						int crownCountRegular = 0;
						if(int.TryParse(crownCountRegularString, out crownCountRegular))
						{
							// For example, 100 crowns at 0.99 gives about 101.0 and 500 at 3.99
							// gives about 125.3, so the second pack wins; because the test is
							// strict >, a tie keeps the earlier pack.
							float dealRatio = crownCountRegular/price;
							if(dealRatio > highest)
							{
								highest = dealRatio;
								ideal = ui;
							}
						}
					}
				}
				else
				{
					// With no pricing yet, a placeholder is shown and the row cannot be chosen as
					// best deal.
					ui.realPrice.text = "...";
				}
				// Passing false keeps the prefab's local layout under the container instead of its
				// world position.
				gameObject.transform.SetParent(itemContainer, false);
				items.Add(ui);
			}

		}

		if(ideal != null)
		{
			ideal.bestDeal.SetActive(true);
		}


	}

	void CleanUp()
	{
		foreach(StoreCrownsPurchaseItemUI item in items)
		{
			Destroy(item.gameObject);
		}
		items.Clear();
	}

	public void BuyPressedForItem(StoreCrownsPurchaseItemUI item)
	{
		// When the store is not ready, a popup is shown and the panel stays in Main.
		if(StoreManager.Instance.StoreReady == false)
		{
			InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("FEATURE_UNAVAILABLE"));
			return;
		}

		// The waiting view hides the close button; only the success or failure handler brings back
		// Main.
		SetState(State.WaitingForPurchaseResponse);
		StoreManager.Instance.PurchaseProduct( item.product );
	}

	private void PurchaseSucceeded(Transaction transaction)
	{
		// Awards the achievement, shows the popup, grants the product, refreshes the crown count,
		// returns to Main and sends analytics.
		SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_5);
	
		InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("STORE_TXT_PURCHASED"));
			
		StoreProduct product = transaction.Product;	
		if(product != null)
		{
			MainMenu.Instance.RewardProduct( product );
	}
		MainMenu.Instance.RefreshCrownCount();

		SetState(State.Main);

		AudioManager.PlaySound("menu_item_buy");

		// Analytics are sent only when pricing exists, because the event carries the price, the
		// localised price and the currency code.
		if(transaction.Product.PurchaseInformation != null && transaction.Product.PurchaseInformation.Pricing != null)
		{
		AnalyticEvent iapStoreEvent = Analytics.ProductPurchasedEvent(transaction.ProductIdentifier,
	                                                       transaction.Product.Category,
	                                                       decimal.ToSingle( transaction.Product.PurchaseInformation.Pricing.GetPrice() ),
	                                                       transaction.Product.PurchaseInformation.Pricing.GetLocalisedPrice(),
	                                                       transaction.Product.PurchaseInformation.Pricing.GetCurrencyCode(),
	                      								   StoreManager.Instance.Catalogue.VerifyPurchases,
	                                                       transaction.Receipt,
	                                                       transaction.ToDictionary());
		
		Global.AddCommonSegmentationParameters(iapStoreEvent);
		
		if(iapStoreEvent != null)
		{
			iapStoreEvent.Send();
		}
	}
	}

	void PurchaseFailed(string message)
	{
		// The message is ignored; a generic translated popup is shown and the panel is made usable
		// again.
		InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("PURCHASE_FAILED"));
		SetState(State.Main);
	}
}
