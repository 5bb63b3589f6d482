/// <summary>
/// A current value and its maximum.
/// </summary>
public class RangeValue
{
    public int current;
    public int max;

    public RangeValue(int current, int max)
    {
        this.current = current;
        this.max = max;
    }
}
