/*
 * Purchase dialog for a single Item. The item is paid in crowns when selectData.storeProductId is
 * empty, and through the store as a product otherwise. ShowMenu stores the item, subscribes to the
 * purchase events, fills in either the crown price or the localised store price, sets Main and
 * pushes the menu. A crown purchase completes at once inside BuyPressed: it deducts the balance,
 * grants the item, saves, logs the spend and closes. A store purchase enters the waiting state and
 * is finished by PurchaseSucceeded or PurchaseFailed.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Store;

public class StoreBuyMenuUI : MonoBehaviour 
{
	public static StoreBuyMenuUI instance;
	public Text heading;
	public Text crownPrice;
	public Text realBuyText;

	public GameObject virtualBuyContainer;
	public GameObject closeButton;
	public GameObject waitingContainer;
	public GameObject itemContainer;

	/// <summary>
	/// Must be set by ShowMenu before SetState or BuyPressed runs, because both read it.
	/// </summary>
	private Item item;
	private Menu menu;

	private State state = State.Main;

	public enum State
	{
		Main,
		WaitingForPurchaseResponse
	}

	public StoreBuyMenuUI()
	{
		instance = this;
	}

	public void Start()
	{
		menu = GetComponent<Menu>();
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
			
			// Returning to Main restores the item's title over the waiting text.
			heading.text = item.Title;
			break;
		case State.WaitingForPurchaseResponse:
			closeButton.SetActive(false);
			waitingContainer.SetActive(true);
			itemContainer.gameObject.SetActive(false);
			heading.text = Localization.Instance.Translate("STORE_WAIT_TXT");
			break;
		}
	}

	public void BuyPressed()
	{
		// An empty product id means the item is bought with crowns.
		if(string.IsNullOrEmpty(item.selectData.storeProductId))
		{
			int crownBalance = Profile.activeProfile.CrownsCurrency;
			// A price equal to the balance is allowed; with a balance of 120 and a price of 150
			// the result is -30, so the crowns prompt opens instead.
			if(crownBalance - item.selectData.buyPrice >= 0)
			{
				Profile.activeProfile.CrownsCurrency -= this.item.selectData.buyPrice;

				string itemId = "";
				// Type "bal" gives a ball_ item and any other type a court_ item; for example id 7
				// becomes "ball_7".
				if(item.selectData.type == "bal")
				{
                    Profile.activeProfile.CreateItem("ball_" + this.item.selectData.id, 1);
					itemId = "ball_"+this.item.selectData.id;
				}
				else
				{
					Profile.activeProfile.CreateItem("court_"+this.item.selectData.id, 1);
					itemId = "court_"+this.item.selectData.id;
				}
				MainMenu.Instance.RefreshAllItemStates();
				MainMenu.Instance.SelectItem(this.item);
				// The save runs after both the deduction and CreateItem, so a single save stores
				// the balance and the new item together.
				Profile.activeProfile.Save();
				MainMenu.Instance.RefreshCrownCount();
				this.item.ShowJustUnlocked();

				AudioManager.PlaySound("menu_item_buy");

				AnalyticEvent crownBalanceEvent = new AnalyticEvent("Currency Spent");
				
				crownBalanceEvent.AddString("CurrencyType",		"Crowns");
				crownBalanceEvent.AddInt("Amount",				item.selectData.buyPrice);
				crownBalanceEvent.AddString("ExchangedFor",		itemId);
				// Balance is recorded after the deduction.
				crownBalanceEvent.AddInt("Balance",				Profile.activeProfile.CrownsCurrency);
				crownBalanceEvent.AddInt("PlayTime",			(int)Bootstrap.Instance.TimeSinceBoot());
				crownBalanceEvent.AddInt("ov:Gained",			Profile.activeProfile.CrownsEarned);
				crownBalanceEvent.AddInt("ov:Spent",			Profile.activeProfile.CrownsSpent);
				
				Global.AddCommonSegmentationParameters(crownBalanceEvent);
				
				crownBalanceEvent.Send();

				// Closing also removes the store event subscriptions that ShowMenu added.
				ClosePressed();
			}
			else
			{
				// This dialog is closed first because ClosePressed pops it only while it is
				// topmost, and the crowns prompt will push over it.
				ClosePressed();
				StoreNeedCrownsMenuUI.instance.ShowMenu();
			}
		}
		else
		{
			if(StoreManager.Instance.StoreReady == false)
			{
				InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("FEATURE_UNAVAILABLE"));
				return;
			}
			// If the catalogue has no such product, nothing happens and the dialog stays in Main.
			StoreProduct product = StoreManager.Instance.Catalogue[this.item.selectData.storeProductId];
			if(product != null)
			{
				SetState(State.WaitingForPurchaseResponse);
				StoreManager.Instance.PurchaseProduct(product);
			}
		}
	}

	public void ClosePressed()
	{
		StoreManager.PurchaseSucceeded -= PurchaseSucceeded;
		StoreManager.PurchaseFailed -= PurchaseFailed;

		if(MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}

	public void ShowMenu(Item newItem)
	{
		this.item = newItem;
		heading.text = item.Title;
		StoreManager.PurchaseSucceeded +=PurchaseSucceeded;
		StoreManager.PurchaseFailed +=PurchaseFailed;

		if(string.IsNullOrEmpty(this.item.selectData.storeProductId))
		{
			crownPrice.text = "" + item.selectData.buyPrice;
			virtualBuyContainer.SetActive(true);
			realBuyText.gameObject.SetActive(false);
		}
		else
		{
			virtualBuyContainer.SetActive(false);
			realBuyText.gameObject.SetActive(true);
			StoreProduct product = StoreManager.Instance.Catalogue[this.item.selectData.storeProductId];
			if(product != null)
			{
				
				if(product.PurchaseInformation != null && product.PurchaseInformation.Pricing != null)
				{
					realBuyText.text = product.PurchaseInformation.Pricing.GetLocalisedPrice();
				}
				else
				{
					// A placeholder is shown until pricing loads; if the product is missing,
					// realBuyText keeps its earlier text.
					realBuyText.text = "...";
				}
			}
			
		}

		// Called after item is assigned, because the Main case reads item.Title.
		SetState(State.Main);

		MenuManager.Instance.PushMenu(menu);
	}

	void PurchaseSucceeded(Transaction transaction)
	{
		SocialManager.instance.AwardAchievement(SocialManager.ACHIEVEMENT_5);
		// The dialog closes before the popup opens because ClosePressed pops it only while it is
		// topmost.
		ClosePressed();
		InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("CARDSTATE_UNLOCKED") + " " + item.selectData.name);	
		// MainMenu.RewardProduct receives the purchased product to grant, and the item states are
		// refreshed afterwards.
		MainMenu.Instance.RewardProduct( transaction.Product );
		MainMenu.Instance.RefreshAllItemStates();
		AudioManager.PlaySound("menu_item_buy");

		// Analytics are sent only when pricing exists, because the event carries the price, the
		// localised price and the currency code.
		if(transaction.Product.PurchaseInformation != null && transaction.Product.PurchaseInformation.Pricing != null)
		{
		AnalyticEvent iapStoreEvent = Analytics.ProductPurchasedEvent(transaction.ProductIdentifier,
		                                                       transaction.Product.Category,
		                                                       decimal.ToSingle(transaction.Product.PurchaseInformation.Pricing.GetPrice() ),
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
		// On failure the dialog stays open in Main with its subscriptions, so the player can
		// retry.
		SetState(State.Main);
		InformationPopupMenuUI.instance.ShowMenu(Localization.Instance.Translate("PURCHASE_FAILED"));
	}
}
