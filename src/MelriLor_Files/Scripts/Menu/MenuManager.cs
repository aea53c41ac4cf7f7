/*
 * Keeps a stack of Menu components where pushing opens a menu and plays its push sound, and
 * popping closes the top menu and plays its pop sound. ShowMenu replaces the top menu. The
 * MonoBehaviour overloads look up a Menu on the same GameObject and do nothing when there is none.
 * Instance is assigned only once Start has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MenuManager : MonoBehaviour {

    // Inspector Variables
    public Menu LaunchMenu;

    // Public Properties
    internal static MenuManager Instance { get; private set; }


    // Private properties
    private Stack<Menu> _menus = new Stack<Menu>();



    // Use this for initialization
    void Start () 
    {
        Instance = this;
    }	

    internal void ShowMenu(MonoBehaviour obj)
    {
        Menu menu = obj.gameObject.GetComponent<Menu>();
        if( menu != null )
        {
            ShowMenu( menu );
        }
    }
    public void ShowMenu(Menu menu)
    {
        // Popping first means that calling this with the menu already on top closes it and pushes
        // it straight back, playing both of its sounds; on an empty stack only the push happens.
        PopMenu();
        PushMenu(menu);
    }

    internal void PushMenu(MonoBehaviour obj)
    {
        Menu menu = obj.gameObject.GetComponent<Menu>();
        if( menu != null )
        {
            PushMenu( menu );
        }
    }
    public void PushMenu(Menu menu)
    {
        // Pushing the menu already on top is ignored, so one menu is never stacked twice in a row;
        // a null menu is ignored too.
        if (_menus.Count > 0)
        {
            if (_menus.Peek() == menu)
                return;
        }

        if (menu != null)
        {
            _menus.Push(menu);
            menu.IsOpen = true;

            if (!string.IsNullOrEmpty(menu.pushMenuSound))
            {
                AudioManager.PlaySound(menu.pushMenuSound, 0.0f, 0.0f);
            }
        }
    }

    public void PopMenu()
    {
        if (_menus.Count > 0)
        {
            Menu menu = _menus.Pop();
            if (!string.IsNullOrEmpty(menu.popMenuSound))
            {
                AudioManager.PlaySound(menu.popMenuSound, 0.0f, 0.0f);
            }

            menu.IsOpen = false;
        }
    }

    public bool IsTopMost(Menu menu)
    {
        bool topMost = false;
        if (_menus.Count > 0)
            topMost = _menus.Peek() == menu;

        return topMost;
    }

    public int StackCount
    {
        get { return _menus.Count; }
    }
}
