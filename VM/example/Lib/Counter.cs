namespace Example
{
    public class Counter
    {
        int total;

        /// <summary>
        /// total keeps growing across calls: Add(2,3) returns 6, then Add(1,4) returns 10.
        /// </summary>
        public int Add(int a, int b)
        {
            total += a * b;
            return total;
        }
    }
}
