namespace Util
{
    /// <summary>
    /// A seeded pseudo-random sequence.
    /// </summary>
    public abstract class IRandom
    {
        public abstract long persudoSeed { get; }
        public abstract int Next();
        public abstract int Next(int bound);
        public abstract long NextLong();
        public abstract bool NextBool();
    }
}
