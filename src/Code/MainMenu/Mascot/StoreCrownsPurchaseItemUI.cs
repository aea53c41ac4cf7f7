/*
 * One crown-pack row created by StoreBuyCrownsMenuUI.Populate; its button hands this row, with its
 * product, back to that menu to buy.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Store;

public class StoreCrownsPurchaseItemUI : MonoBehaviour 
{
	public Text crownValue;
	public Text realPrice;
	public GameObject bestDeal;
	public StoreProduct product;

	public Text description;

	void Start()
	{
		description.text = Localization.Instance.Translate("STORE_TXT_TAP");
	}

	public void ButtonPressed()
	{
		StoreBuyCrownsMenuUI.instance.BuyPressedForItem(this);
	}
}
