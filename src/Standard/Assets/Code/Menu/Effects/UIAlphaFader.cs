/*
 * Fades every Graphic found under this object at Start by running queued UIAlphaFaderState entries
 * one at a time, in the order they were added. Each frame only the front state advances, and the
 * alpha it outputs is written to all cached graphics. A state is dropped once its Update returns
 * true, with that final value still applied on that frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIAlphaFader : MonoBehaviour
{
    List<UIAlphaFaderState> states = new List<UIAlphaFaderState>();
    Graphic[] graphics;

    // Use this for initialization
    void Start()
    {
        graphics = GetComponentsInChildren<Graphic>();
    }

    // Update is called once per frame
    void Update()
    {
        if (graphics == null)
        {
            return;
        }

        if (states.Count > 0)
        {
            float dt = Time.deltaTime;
            float value = 0;

            if (states[0].Update(dt, out value))
            {
                states.RemoveAt(0);
            }

            foreach(Graphic g in graphics)
            {
                Color c = g.color;
                g.color = new Color(c.r, c.g, c.b,value);
            }
        }
    }

    public void AddState(UIAlphaFaderState state)
    {
        states.Add(state);
    }
}
