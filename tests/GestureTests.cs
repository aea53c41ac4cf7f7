using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GestureTests
{
    // A path turning by `turn` radians around a circle of radius 2, starting at `start` (radians).
    static List<Vector2> Arc(float start, float turn, int steps = 40, float cx = 0f, float cy = 0f)
    {
        var points = new List<Vector2>();
        for (int i = 0; i <= steps; i++)
        {
            float a = start + turn * i / steps;
            points.Add(new Vector2(cx + 2f * Mathf.Cos(a), cy + 2f * Mathf.Sin(a)));
        }
        return points;
    }

    static DunkGestureRecogniser Recogniser()
    {
        Engine.Reset();
        var recogniser = new GameObject("recogniser").AddComponent<DunkGestureRecogniser>();
        recogniser.RegisterGesture(Gesture.WINDMILL, new List<GestureSegment> { new GestureSegment(float.MinValue, -4.712389f, 0f, 0f) });
        recogniser.RegisterGesture(Gesture.TOMAHAWK, new List<GestureSegment> { new GestureSegment(-3.1415927f, -1.2f, 0, 0), new GestureSegment(0.1f, float.MaxValue, 0, 0) });
        return recogniser;
    }

    [Fact]
    public void AClockwiseCircleIsAWindmill()
    {
        Assert.Equal((int)Gesture.WINDMILL, Recogniser().MatchGestures(Arc(0f, -5.5f)));
    }

    [Fact]
    public void TwoArcsSplitAtASharpCornerMakeATomahawkAndAStraightLineNothing()
    {
        var recogniser = Recogniser();
        // a clockwise arc of 2 rad, a sharp turn back, then a counter-clockwise arc of 1 rad
        var path = Arc(1.5707964f, -2f, 20);
        Vector2 end = path[path.Count - 1];
        Vector2 back = (path[path.Count - 2] - end).normalized;
        Vector2 center = end - 2f * new Vector2(back.y, -back.x);
        float start = Mathf.Atan2(end.y - center.y, end.x - center.x);
        path.AddRange(Arc(start, 1f, 5, center.x, center.y).GetRange(1, 5));
        Assert.Equal((int)Gesture.TOMAHAWK, recogniser.MatchGestures(path));

        var line = new List<Vector2>();
        for (int i = 0; i < 20; i++) line.Add(new Vector2(i * 0.5f, 0f));
        Assert.Equal(-1, recogniser.MatchGestures(line));
    }

    [Fact]
    public void ChainsCountTricksAndBallsAndTheTrackerCountsUniqueChains()
    {
        Engine.Reset();
        GameObject first = new GameObject("ball1"), second = new GameObject("ball2");
        var chain = new GestureChain();
        chain.GestureComplete(Gesture.WINDMILL, first);
        chain.GestureComplete(Gesture.BALL_SWITCH, second);
        chain.GestureComplete(Gesture.WINDMILL, second);
        Assert.Equal(3, chain.GetLength());
        Assert.Equal(2, chain.GetGestureCount(Gesture.WINDMILL));
        Assert.Equal(0, chain.GetGestureCount(Gesture.REBOUND));
        Assert.Equal(2, chain.GetUniqueBallCount());
        Assert.Equal(Gesture.WINDMILL, chain.GetLastGesture().gesture);

        var tracker = new GameObject("tracker").AddComponent<GestureTracker>();
        tracker.GestureChainComplete(chain);
        tracker.GestureChainComplete(chain);
        var shortChain = new GestureChain();
        shortChain.GestureComplete(Gesture.REBOUND, first);
        tracker.GestureChainComplete(shortChain);
        Assert.Equal(2, tracker.GetNumUniqueChains());
        Assert.Equal(1, tracker.GetNumUniqueChains(3));

        chain.Reset();
        Assert.Equal(0, chain.GetLength());
        Assert.Equal(string.Empty, chain.GetStringKey());
    }
}
