/*
 * Shows a one-line information popup through MenuManager, and closes it from a button. It needs
 * Start to have cached the Menu first.
 */
using UnityEngine;
using UnityEngine.UI;

public class InformationPopupMenuUI : MonoBehaviour {

	public static InformationPopupMenuUI instance;
	
	public UnityEngine.UI.Text description;

	private Menu menu;
	
	public InformationPopupMenuUI(){ instance = this; }
	
	public void Start(){
		menu = this.GetComponent<Menu>();
	}
	
	public void ClosePressed(){
		// The topmost check keeps this from popping another menu.
		if( MenuManager.Instance.IsTopMost(menu) ){
			MenuManager.Instance.PopMenu();
		}
	}
	public void ShowMenu(string _description) {
		description.text = _description;
		MenuManager.Instance.PushMenu(menu);
	}
}
