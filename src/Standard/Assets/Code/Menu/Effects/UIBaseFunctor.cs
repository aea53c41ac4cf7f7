/*
 * Base component for timed UI animations. After waiting delay seconds it calls DoInit once, then
 * each frame turns elapsed time into progress t, reshapes t by the loop mode and passes it to
 * SetFunction, which subclasses override. CreateFunctor adds and configures one on a GameObject.
 * In the NONE and SMOOTHSTEP modes the component destroys itself when t reaches 1; the other modes
 * keep running until removed, for example by RemoveAllFunctors.
 */
using UnityEngine;

public class UIBaseFunctor : MonoBehaviour
{
    public float delay;
    public float duration;
    public float time;
    public UIFunctorLoopType loop;

    /// <summary>
    /// Fields are set straight after AddComponent, before the component's first Update, so callers
    /// can still set subclass targets such as final_scale on the returned object.
    /// </summary>
    public static T CreateFunctor<T>(GameObject parent, float duration, float delay, UIFunctorLoopType loop = UIFunctorLoopType.FUNCLOOP_NONE) where T : MonoBehaviour
    {
        UIBaseFunctor funct = parent.AddComponent<T>() as UIBaseFunctor;
        funct.duration = duration;
        funct.delay = delay;
        funct.loop = loop;

        return funct as T;
    }

    public static void RemoveAllFunctors(GameObject parent)
    {
        UIBaseFunctor[] functors = parent.GetComponents<UIBaseFunctor>();
        foreach (UIBaseFunctor functor in functors)
        {
            Destroy(functor);
        }

        functors = null;
    }

    void Update()
    {
        float dt = Time.deltaTime;

        // When the countdown crosses zero, time is reset so the block below calls DoInit in that
        // same frame; a functor created with no delay starts with time at 0 and initialises on its
        // first frame.
        if (delay > 0)
        {
            delay -= dt;
            if (delay <= 0)
            {
                time = 0;
            }
        }
        if (delay <= 0)
        {
            if (time == 0)
            {
                DoInit();
            }
            time += dt;

            float t;
            // A zero or negative duration gives t = 1 at once, so a NONE functor applies its end
            // value and is destroyed in its first active frame; otherwise, for example, duration 2
            // and time 0.5 give t = 0.25.
            if (duration <= 0)
            {
                t = 1;
            }
            else
            {
                t = time / duration;
            }


            switch (loop)
            {
                case UIFunctorLoopType.FUNCLOOP_LOOP:
                    {
                        t = t % 1;
                        break;
                    }
                case UIFunctorLoopType.FUNCLOOP_FLIPFLOP:
                    {
                        // Triangle wave between 0 and 1: a raw t of 1.5 or 2.5 both give 0.5.
                        t = t % 2;
                        if (t > 1) t = 2 - t;
                        break;
                    }
                case UIFunctorLoopType.FUNCLOOP_SMOOTHSTEP:
                    {
                        t = Mathf.Clamp(t, 0f, 1f);
                        // Smoothstep 3t² − 2t³ on the clamped t: 0.25 gives 0.15625 and 0.5 gives
                        // 0.5.
                        t = (3 - 2 * t) * (t * t);
                        break;
                    }
                case UIFunctorLoopType.FUNCLOOP_COSINE:
                    {
                        // Equals (1 − cos 2πt) / 2, so the output goes 0, 1, 0 over each duration:
                        // t 0 gives 0, t 0.5 gives 1, and t 1 gives 0.
                        t = (Mathf.Cos(t * Mathf.PI * 2 + Mathf.PI) + 1) * 0.5f;
                        break;
                    }
                default:
                    {
                        t = Mathf.Clamp(t, 0f, 1f);
                        break;
                    }
            }

            SetFunction(t);

            if (loop == UIFunctorLoopType.FUNCLOOP_NONE ||
                loop == UIFunctorLoopType.FUNCLOOP_SMOOTHSTEP)
            {
                if (t >= 1)
                {
                    Destroy(this);
                }
            }
        }
    }

    public virtual void DoInit()
    {
    }

    public virtual void SetFunction(float t)
    {
    }

}
