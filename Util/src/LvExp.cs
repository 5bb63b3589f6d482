/// <summary>
/// Pairs a public integer level with a public RangeValue experience field.
/// </summary>
public struct LvExp
{
    public int lv;
    public RangeValue exp;
}
