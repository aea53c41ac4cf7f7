using System;
using UnityEngine;
using UnityEngine.UI;

public class UITextValueFunctor : UIBaseFunctor
{
    public float start_value;
    public float end_value;
    Text label;

    public override void DoInit()
    {
        label = GetComponent<Text>();

        Int32 num;
        Int32.TryParse(label.text, out num);
        start_value = num;
    }

    public override void SetFunction(float t)
    {
        float value = Mathf.Lerp(start_value, end_value, t);
        label.text = string.Empty + (int)value;
    }
}
