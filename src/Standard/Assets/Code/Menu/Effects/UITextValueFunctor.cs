/*
 * Counts a Text label's number from its current value toward end_value, writing whole numbers each
 * frame.
 */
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

        Int32 parsed_value;
        // When the text does not parse as an integer, TryParse sets parsed_value to 0, so counting
        // starts from 0.
        Int32.TryParse(label.text, out parsed_value);
        start_value = parsed_value;
    }

    public override void SetFunction(float t)
    {
        float value = Mathf.Lerp(start_value, end_value, t);
        // The cast truncates toward zero, so 12.9 is shown as 12.
        label.text = string.Empty + (int)value;
    }
}
