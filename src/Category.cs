/// <summary>
/// Category values, with All as a third choice after B and A.
/// </summary>
public enum Category
{
    B,
    A,
    All
};
