/*
 * Shows a confirmation popup with caller-supplied button and description text by pushing its Menu
 * onto MenuManager. Both buttons only close it. The Menu is cached in Start, so ShowMenu relies on
 * Start having run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericConfirmationMenu : MonoBehaviour {

	public static GenericConfirmationMenu instance;
	
	public UnityEngine.UI.Text description;
	public UnityEngine.UI.Text confirmationButtonText;
	
	public UnityEngine.UI.Button confirmationButton;
	public UnityEngine.UI.Button closeButton;
    
	private Menu menu;
	
	public GenericConfirmationMenu()
	{
		instance = this;
	}
	
	public void Start()
	{
		menu = this.GetComponent<Menu>();
	}
	
	public void ClosePressed()
	{
		// Pops only when this menu is on top, so a press never closes some other menu.
		if (MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}
	
	public void ConfirmationPressed()
	{
		if (MenuManager.Instance.IsTopMost(menu))
		{
			MenuManager.Instance.PopMenu();
		}
	}
	
	public void ShowMenu(string confirmationText, string descriptionText)
	{
		// Listeners are cleared before they are re-added, so repeated ShowMenu calls don't stack
		// duplicate handlers on one click.
		confirmationButton.onClick.RemoveAllListeners();
		confirmationButton.onClick.AddListener(ConfirmationPressed);

		closeButton.onClick.RemoveAllListeners();
		closeButton.onClick.AddListener(ClosePressed);

		confirmationButtonText.text = confirmationText;
		description.text = descriptionText;
		MenuManager.Instance.PushMenu(menu);
	}
}
