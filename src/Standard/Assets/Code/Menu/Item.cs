/*
 * Drives one card for a mascot, ball, environment or extra. Each Refresh method reads the active
 * Profile and sets the card's button text and colour, background state, price, affordable and new
 * badges, and whether it counts as purchased. The Selected setter supplies the highlighted or
 * plain look, which the refresh methods start from and then override. SetTexture loads the card
 * icon from the BuiltIn asset bundle. OnSelected and InfoButtonPressed pass clicks on to the main
 * menu and the description menu, and ShowJustUnlocked plays a grow-and-fade animation on the
 * unlocked overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Item : MonoBehaviour
{
    public  Image                       image;
    public  Image                       thumbnail;
    public  Text                        title;
    public  Text                        detail;

    public  Image                       buttonColor;
    public Text                         buttonText;

    public SpriteState backgroundState;

    public Text                         crownPrice;
    public GameObject                   priceContainer;
    public GameObject                   infoButton;

    /// <summary>
    /// Per-item data read by the refresh methods: prices, translation keys for the card detail and
    /// the info popup, and for extras a link URL and a store product id.
    /// </summary>
    public MainMenu.Select              selectData;

    public GameObject                   affordable;
    
    public GameObject unlocked;

    public GameObject newIcon;

    public enum PurchaseState
    {
        Available,
        Purchased
    }

    /// <summary>
    /// The mascot, ball and environment refreshes set Purchased for a selected, owned or rented
    /// item and Available otherwise; RefreshExtraState leaves this field unchanged.
    /// </summary>
    public PurchaseState                purchaseState;

    bool                                selected;

    /// <summary>
    /// Passed to MainMenu.OnSelect together with index when the card is clicked.
    /// </summary>
    string                              type;

    public bool Selected
    {
        get { return selected; }
        set
        {
            // Setting true gives the highlighted look and the translated selected label. Setting
            // false restores the plain colours but leaves the button text as it was, so callers
            // write their own text afterwards. Both branches reset image to white, and the refresh
            // methods recolour it for unselected cards.
            selected = value;

            if (value == true)
            {
                backgroundState.State = 1;
                buttonText.color = new Color(0.96f, 0.88f, 0.39f);
                buttonText.text = Localization.Instance.Translate("CARDSTATE_SELECTED");
                buttonColor.color = new Color(1.00f, 0.69f, 0.05f);
                image.color = Color.white;
            }
            else
            {
                buttonText.color = Color.white;
                backgroundState.State = 0;
                buttonColor.color = new Color(0.74f, 0.62f, 0.74f);
                image.color = Color.white;
            }
        }
    }

    public int index
    {
        get;
        set;
    }

    public string Type
    {
        get { return type; }
        set
        {
            type = value;
        }
    }

    public string Title
    {
        get { return title.text; }
        set
        {
            // A null key or a missing Text leaves the label unchanged; otherwise the key is
            // translated and shown upper-cased, and Detail follows the same rule.
            if (value == null || title == null)
                return;
            title.text = Localization.Instance.Translate(value).ToUpper();
        }
    }

    public string Detail
    {
        get { return detail.text; }
        set
        {
            if (value == null || detail == null)
                return;
            detail.text = Localization.Instance.Translate(value).ToUpper();
        }
    }

    /// <summary>
    /// Compared with the profile's active mascot, ball or environment, and used to build profile
    /// item keys such as "ball_" + Id and Id + "_seen".
    /// </summary>
    public string Id
    {
        get;
        set;
    }

    /// <summary>
    /// Maps the short asset type to an icon folder and loads a PNG from the BuiltIn bundle; for
    /// example, type "bal" and file "x" give Content/Standard/BuiltIn/Icons/Balls/x.png. When
    /// nothing loads it returns false and leaves the thumbnail untouched. On success the thumbnail
    /// gets a new material using the UI/Unlit/Detail shader, with the texture as its main texture.
    /// </summary>
    public bool SetTexture(string a_filePath, string a_assetType)
    {
        string folder = string.Empty;
        switch (a_assetType)
        {
            case "env":
                folder = "Environments";
                // Only environment icons resize the thumbnail, to 530 by 346.
                thumbnail.rectTransform.sizeDelta = new Vector2(530, 346);
                break;
            case "bal":
                folder = "Balls";
                break;
            case "mas":
                folder = "Mascots";
                break;
            case "ext":
                folder = "Extras";
                break;
            default:
                // Any other type leaves folder empty, so the path has an empty folder segment; the
                // error is logged only in the editor.
                if (Global.isEditor)
                {
                    Debug.LogError("Invalid asset type = " + a_assetType);
                }
                break;
        }

        string assetPath = "Content/Standard/BuiltIn/Icons/" + folder + "/" + a_filePath + ".png";
        AssetBundle assetBundle = AssetLoader.GetBundle("BuiltIn");
        Texture texture = AssetLoader.Load<Texture>(assetBundle, assetPath);
        if (texture == null)
        {
            return false;
        }

        Material material = new Material(Shader.Find("UI/Unlit/Detail"));

        thumbnail.material = material;
        thumbnail.material.mainTexture = texture;

        return true;
    }

    void Update()
    {
    }

    public void OnSelected()
    {
        // The card only forwards the index and type that were assigned to it; MainMenu decides
        // what selecting them does.
        MainMenu.Instance.OnSelect(index, type);
    }

    public void InfoButtonPressed()
    {
        // Both keys come from selectData and are translated here before being handed to the
        // description menu.
        StoreItemDescriptionMenuUI.instance.ShowMenu(Localization.Instance.Translate(selectData.infoHeadingTranslation), Localization.Instance.Translate(selectData.infoDetailTranslation));
    }

    public void RefreshMascotState()
    {
        // Badges are cleared first and turned back on only when their condition holds, so a card
        // can be refreshed repeatedly without leftovers.
        affordable.SetActive(false);
        newIcon.SetActive(false);

         // The active mascot is lower-cased but Id is not, so a match needs Id stored in lower
         // case.
         string activeMascotId = Profile.activeProfile.Mascot.ToLower();

        if (Id == activeMascotId)
        {
            Selected = true;
            purchaseState = PurchaseState.Purchased;
        }
        else
        {
            Selected = false;
            buttonText.text = Localization.Instance.Translate("CARDSTATE_USEME");
            purchaseState = PurchaseState.Available;
        }

        if(selected == false)
        {
            image.color = new Color(0.23f, 0.66f, 0.60f);
        }

        string mascotName = Id;

        // Ownership comes from profile item counts. A count above zero for
        // mascot_entrance_<id>_buy means bought; otherwise a count above zero for _rent means
        // rented, with that many uses left. These checks also run for the selected mascot, so a
        // selected rented mascot shows its remaining uses instead of the selected label.
        int itemCount_Rent = Profile.activeProfile.GetItemCount("mascot_entrance_" + mascotName + "_rent");

        if (Profile.activeProfile.GetItemCount("mascot_entrance_" + mascotName + "_buy") > 0)
        {
            purchaseState = PurchaseState.Purchased;

            if (Id != activeMascotId)
            {
                buttonText.text = Localization.Instance.Translate("CARDSTATE_UNSELECTED");
                buttonColor.color = new Color(0.30f, 0.72f, 0.23f);
            }
        }
        else if (itemCount_Rent > 0)
        {
            // With 3 uses left, the label is the translated CARDSTATE_USES text followed by 3;
            // with 1 left, the text turns red.
            buttonText.text = Localization.Instance.Translate("CARDSTATE_USES") + itemCount_Rent;
            purchaseState = PurchaseState.Purchased;

            if (itemCount_Rent == 1)
            {
                buttonText.color = Color.red;
            }

            if (Id != activeMascotId)
            {
                buttonColor.color = new Color(0.30f, 0.72f, 0.23f);
            }
        }
        else if (selected == false)
        {
            // Only a mascot that is neither selected, bought nor rented can show the affordable
            // badge, and it appears when crowns cover either the rent price or the buy price.
            if (Profile.activeProfile.CrownsCurrency >= selectData.rentPrice || Profile.activeProfile.CrownsCurrency >= selectData.buyPrice)
            {
                affordable.SetActive(true);
            }
        }

        // The new badge stays until the profile holds a non-zero count for Id + "_seen".
        if (Profile.activeProfile.GetItemCount(Id + "_seen") == 0)
        {
            newIcon.SetActive(true);
        }

        // Mascots are the only card type here that shows the info button; the other refreshes hide
        // it.
        infoButton.SetActive(true);

        detail.text = Localization.Instance.Translate(selectData.cardDetailTranslation);
    }

    /// <summary>
    /// Follows the mascot pattern, but ownership is the single profile item ball_&lt;Id&gt; with no
    /// renting, and Id is compared with the active ball without lower-casing.
    /// </summary>
    public void RefreshBallState()
    {
        affordable.SetActive(false);
        newIcon.SetActive(false);

        if (Id == Profile.activeProfile.Ball)
        {
            Selected = true;
            purchaseState = PurchaseState.Purchased;
        }
        else
        {
            Selected = false;
            int itemCount = Profile.activeProfile.GetItemCount("ball_" + Id);
            // An owned ball shows the button text and hides the price. An unowned one hides the
            // text, shows buyPrice, and gets the affordable badge when crowns are at least that
            // price.
            if (itemCount > 0)
            {
                buttonText.gameObject.SetActive(true);
                buttonText.text = Localization.Instance.Translate("CARDSTATE_UNSELECTED");
                priceContainer.SetActive(false);
                purchaseState = PurchaseState.Purchased;

                buttonColor.color = new Color(0.30f, 0.72f, 0.23f);
            }
            else
            {
                buttonText.gameObject.SetActive(false);
                priceContainer.SetActive(true);
                crownPrice.text = string.Empty + selectData.buyPrice;
                purchaseState = PurchaseState.Available;

                if (Profile.activeProfile.CrownsCurrency >= selectData.buyPrice)
                {
                    affordable.SetActive(true);
                }
            }
        }
        if (selected == false)
        {
            image.color = new Color(0.78f, 0.19f, 0.50f);
        }

        infoButton.SetActive(false);
        detail.text = Localization.Instance.Translate(selectData.cardDetailTranslation);

        if (thumbnail != null)
        {
            // Ball icons are drawn at 1.5 times size, and RefreshExtraState sets the thumbnail
            // back to 1.
            thumbnail.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }

        if (Profile.activeProfile.GetItemCount(Id + "_seen") == 0)
        {
            newIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Mirrors RefreshBallState, using the profile item court_&lt;Id&gt; and the active
    /// environment. It leaves the thumbnail scale alone and uses its own unselected image colour.
    /// </summary>
    public void RefreshEnvironmentState()
    {
        affordable.SetActive(false);
        newIcon.SetActive(false);

        if (Id == Profile.activeProfile.Environment)
        {
            Selected = true;
            purchaseState = PurchaseState.Purchased;
        }
        else
        {
            Selected = false;
            int itemCount = Profile.activeProfile.GetItemCount("court_" + Id);
            if (itemCount > 0)
            {
                buttonText.gameObject.SetActive(true);
                buttonText.text = Localization.Instance.Translate("CARDSTATE_UNSELECTED");
                priceContainer.SetActive(false);
                purchaseState = PurchaseState.Purchased;

                buttonColor.color = new Color(0.30f, 0.72f, 0.23f);
            }
            else
            {
                buttonText.gameObject.SetActive(false);
                priceContainer.SetActive(true);
                crownPrice.text = string.Empty + selectData.buyPrice;
                purchaseState = PurchaseState.Available;

                if (Profile.activeProfile.CrownsCurrency >= selectData.buyPrice)
                {
                    affordable.SetActive(true);
                }
            }
        }
        if (selected == false)
        {
            image.color = new Color(0.27f, 0.64f, 0.05f);
        }
        infoButton.SetActive(false);
        detail.text = Localization.Instance.Translate(selectData.cardDetailTranslation);

        if (Profile.activeProfile.GetItemCount(Id + "_seen") == 0)
        {
            newIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Extras never go through Selected. The look depends only on the link URL and the store
    /// product id, and the product check runs last, so its button colour and text win when both are
    /// set.
    /// </summary>
    public void RefreshExtraState()
    {
        infoButton.SetActive(false);
        affordable.SetActive(false);
        newIcon.SetActive(false);

        buttonText.color = Color.white;

        detail.text = Localization.Instance.Translate(selectData.cardDetailTranslation);

        image.color = new Color(0.5f, 0.5f, 0.5f);

        if (string.IsNullOrEmpty(selectData.linkURL) == false)
        {
            buttonText.text = Localization.Instance.Translate("CARD_STATE_LINK");
            buttonColor.color = new Color(0.30f, 0.72f, 0.23f);
        }

        if (string.IsNullOrEmpty(selectData.storeProductId) == false)
        {
            buttonColor.color = new Color(0.74f, 0.62f, 0.74f);

            // When offline this sets the unavailable label, but the catalogue lookup below still
            // runs and may overwrite it with the unlocked or price text.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                buttonText.text = Localization.Instance.Translate("CARDSTATE_UNAVAILABLE");
            }

            var storeProduct = MelriLor.Core.Singleton<MelriLor.Store.StoreManager>.Instance.Catalogue[selectData.storeProductId];
            if (storeProduct != null)
            {
                // The item counts as unlocked when the product is purchased, when the profile has
                // UnlockAll, or for the NoAds product when ads are already disabled. The look then
                // matches the Selected true branch, but with the unlocked label.
                if (storeProduct.Purchased || Profile.activeProfile.UnlockAll
                    || ((selectData.storeProductId == "NoAds") && (Profile.activeProfile.AdsDisabled)))
                {
                    backgroundState.State = 1;
                    buttonText.color = new Color(0.96f, 0.88f, 0.39f);
                    buttonColor.color = new Color(1.00f, 0.69f, 0.05f);
                    image.color = Color.white;
                    buttonText.text = Localization.Instance.Translate("CARDSTATE_UNLOCKED");
                }
                else
                {
                    backgroundState.State = 0;

                    // Without pricing information no price can be shown, so the card reads
                    // unavailable instead.
                    if (storeProduct.PurchaseInformation != null && storeProduct.PurchaseInformation.Pricing != null)
                    {
                        buttonText.text = storeProduct.PurchaseInformation.Pricing.GetLocalisedPrice();
                    }
                    else
                    {
                        buttonText.text = Localization.Instance.Translate("CARDSTATE_UNAVAILABLE");
                    }
                }
            }
            else
            {
                buttonText.text = Localization.Instance.Translate("CARDSTATE_UNAVAILABLE");
            }
        }

        if (thumbnail != null)
        {
            thumbnail.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        if (Profile.activeProfile.GetItemCount(Id + "_seen") == 0)
        {            
            newIcon.SetActive(true);
        }
    }

	/// <summary>
	/// Shows the unlocked overlay and animates it. Scale goes from 0.9 to 1.45 over 2 seconds,
	/// while alpha fades from its current value to 0 over 1.5 seconds after a 0.5 second delay, so
	/// both finish 2 seconds in and destroy themselves. The 0.9 scale is set first because the
	/// scale functor takes its start from localScale. The targets can be set after CreateFunctor
	/// returns because the functors read them only in Update. The overlay stays active afterwards,
	/// just fully transparent.
	/// </summary>
	public void ShowJustUnlocked()
	{
		unlocked.SetActive(true);
		unlocked.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		UIScaleFunctor functor = UIBaseFunctor.CreateFunctor<UIScaleFunctor>(unlocked, 2.0f, 0.0f, UIFunctorLoopType.FUNCLOOP_NONE);
		functor.final_scale = new Vector3(1.45f, 1.45f, 1.45f);

		UIAlphaFunctor afunctor = UIBaseFunctor.CreateFunctor<UIAlphaFunctor>(unlocked, 1.5f, 0.5f, UIFunctorLoopType.FUNCLOOP_NONE);
		afunctor.final_alpha = 0f;
	}
}
