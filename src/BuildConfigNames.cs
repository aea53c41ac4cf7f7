/// <summary>
/// Build configuration names; slamdunkking is the only value.
/// </summary>
public enum BuildConfigNames
{
    slamdunkking,
};
