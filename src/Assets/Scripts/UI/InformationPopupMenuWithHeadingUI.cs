/*
 * Shows an information popup with a heading and a description through MenuManager. The Menu is
 * cached in Start, which must run before ShowMenu.
 */
using UnityEngine;
using UnityEngine.UI;

public class InformationPopupMenuWithHeadingUI : MonoBehaviour {

	public static InformationPopupMenuWithHeadingUI instance;
	
	public UnityEngine.UI.Text heading;
	public UnityEngine.UI.Text description;

	private Menu menu;
	
	public InformationPopupMenuWithHeadingUI(){ instance = this; }
	
	public void Start(){
		menu = this.GetComponent<Menu>();
	}
	
	public void ClosePressed(){
		// Pops only when this menu is topmost, so other menus stay open.
		if( MenuManager.Instance.IsTopMost(menu) ){
			MenuManager.Instance.PopMenu();
		}
	}

	public void ShowMenu(string _heading, string _description) {
		heading.text = _heading;
		description.text = _description;
		MenuManager.Instance.PushMenu(menu);
	}
}
