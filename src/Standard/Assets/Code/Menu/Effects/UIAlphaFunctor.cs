/*
 * Animates the alpha of every Graphic under this object, inactive ones included, from the first
 * graphic's alpha at start to final_alpha; DoInit falls back to a start of 1 when no graphics were
 * found.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlphaFunctor : UIBaseFunctor
{
    public float initial_alpha;
    public float final_alpha;
    public bool recurse;

    private Graphic[] graphics;

    void Start()
    {
        graphics = GetComponentsInChildren<Graphic>(true);
    }

    public override void DoInit()
    {
        if (graphics != null && graphics.Length > 0)
        {
            initial_alpha = graphics[0].color.a;
        }
        else
        {
            initial_alpha = 1;
        }
    }

    public override void SetFunction(float t)
    {
        // Each graphic keeps its own RGB and only alpha changes; for example, a start of 1,
        // final_alpha 0 and t 0.25 give 0.75.
        float value = Mathf.Lerp(initial_alpha, final_alpha, t);

        foreach (Graphic g in graphics)
        {
            Color c = g.color;
            g.color = new Color(c.r, c.g, c.b, value);
        }
    }
}
