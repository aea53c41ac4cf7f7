/*
 * Plain data types: a rank's unlock details, a UnityEvent that passes one of them to listeners,
 * and a named item count.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;

public class RankUnlockInfo
{
    public string rank_name;
    public int required_xp;
    public int crown_bonus;
    public Gesture gesture;
    public Rank rank;
}

/// <summary>
/// Subclassing gives listeners a concrete, non-generic event type that carries a RankUnlockInfo.
/// </summary>
public class RankUnlockInfoEvent : UnityEvent<RankUnlockInfo>
{
};

public class ProfileItem
{
    public System.String name;
    public int count;
}
