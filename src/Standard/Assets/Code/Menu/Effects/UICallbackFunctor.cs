/*
 * Uses the base timing with no visual change to run one callback when the animation starts and
 * another when progress reaches 1. The typed setters wrap the caller's Action in an object-taking
 * lambda and store its parameter, casting it back when invoked.
 */
using UnityEngine;
using System;

public class UICallbackFunctor : UIBaseFunctor
{
    public void SetOnBegin<TIn>(Action<TIn> func, TIn parameter)
    {
        onBegin = o => func((TIn)o);
        onBeginParam = parameter;
    }

    public void SetOnEnd<TIn>(Action<TIn> func, TIn parameter)
    {
        onEnd = o => func((TIn)o);
        onEndParam = parameter;
    }

    Action<object> onBegin;
    Action<object> onEnd;

    object onBeginParam;
    object onEndParam;

    public override void DoInit()
    {
        if (onBegin != null)
            onBegin(onBeginParam);
    }

    public override void SetFunction(float t)
    {
        // In the default loop mode, t reaches 1 on the frame before the base class destroys the
        // component, so onEnd fires once there.
        if (onEnd != null && t >= 1.0f)
            onEnd(onEndParam);
    }
}
