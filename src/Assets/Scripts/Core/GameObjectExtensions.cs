using UnityEngine;
using UnityEngine.UI;

// Lookups and fades the game does on whole UI/prefab hierarchies.
public static class GameObjectExtensions
{
    // The first descendant with this name, searched depth first; null when there is none.
    public static GameObject FindChild(this GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = child.gameObject.FindChild(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    // Sets the alpha of every UI graphic on the object and below it.
    public static void SetGraphicAlpha(this GameObject obj, float alpha)
    {
        foreach (Graphic graphic in obj.GetComponentsInChildren<Graphic>(true))
        {
            Color c = graphic.color;
            graphic.color = new Color(c.r, c.g, c.b, alpha);
        }
    }
}
