/*
 * Shows a wait message by pushing its Menu. CloseMenu must be called from elsewhere, because the
 * popup has no button of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericWaitMenuUI : MonoBehaviour {

	public static GenericWaitMenuUI instance;
	
	public UnityEngine.UI.Text description;

	private Menu menu;
	
	public GenericWaitMenuUI(){ instance = this; }
	
	public void Start(){
		menu = this.GetComponent<Menu>();
	}
	
	
	public void CloseMenu(){
		// Pops only when this menu is topmost.
		if( MenuManager.Instance.IsTopMost(menu) ){
			MenuManager.Instance.PopMenu();
		}
	}

	public void ShowMenu(string _description) {
		description.text = _description;
		MenuManager.Instance.PushMenu(menu);
	}
}
