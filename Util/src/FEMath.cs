public static class FEMath
{
    /// <summary>
    /// The exponent of the smallest power of two not below value: 1 gives 0, 100 gives 7.
    /// </summary>
    public static int PowerOf2(int value)
    {
        int s = 0;
        while ((1 << s) < value)
            ++s;
        return s;
    }
}
