using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GestureTests
{
    // A path turning by `turn` radians around a circle of radius 2, starting at `start` (radians).
    static List<Vector2> Arc(float start, float turn, int steps, float cx = 0f, float cy = 0f)
    {
        var points = new List<Vector2>();
        for (int i = 0; i <= steps; i++)
        {
            float a = start + turn * i / steps;
            points.Add(new Vector2(cx + 2f * Mathf.Cos(a), cy + 2f * Mathf.Sin(a)));
        }
        return points;
    }

    [Fact]
    public void TwoArcsSplitAtASharpCornerMakeATomahawkAndAStraightLineNothing()
    {
        Game.Play(GameMode.PHASE_TIMER_MODE);
        var recogniser = Engine.FindLive<DunkGestureRecogniser>().Single();   // with the tricks the game registers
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
