using System;

namespace Util
{
    /// <summary>
    /// Pseudo random number generator.
    /// </summary>
    public class FastRandom : IRandom
    {
        private static readonly object m_global = new object();

        /**
         * The scrambling constants of a 48-bit linear congruential generator.
         */
        private const long MULTIPLIER = 0x5DEECE66DL;
        private const long ADDEND = 0xBL;
        private const long MASK = 0xFFFFFFFFFFFFL;
        private const double DOUBLE_UNIT = 1.1102230246251565e-16;

        private static long m_seedUniquifier = 8682522807148012L;

        private long m_seed = 0;
        private long m_startSeed;
        private double m_nextNextGaussian;
        private bool m_haveNextNextGaussian = false;

        public override long persudoSeed { get { return m_startSeed; } }

        /**
         * A default constructor.
         * Seeds from a shared uniquifier combined with the current time.
         */
        public FastRandom()
        {
            lock (m_global)
            {
                m_seedUniquifier *= 181783497276652981L;
                SetSeed(m_seedUniquifier ^ DateTime.Now.Ticks);
            }
        }

        /**
         * @param in The seed. The scrambling constants are then applied in order
         * to make the seed more arbitrary.
         */
        public FastRandom(long seed)
        {
            SetSeed(seed);
        }

        private void SetSeed(long seed)
        {
            m_startSeed = seed;
            m_seed = (seed ^ MULTIPLIER) & MASK;
            m_haveNextNextGaussian = false;
        }

        private int Process(int bits)
        {
            m_seed = (m_seed * MULTIPLIER + ADDEND) & MASK;
            return (int)RightMove(m_seed, (48 - bits));
        }

        // 右移运算
        public static long RightMove(long value, int pos)
        {
            if (pos != 0)
            {
                long mask = long.MaxValue/*0x7FFFFFFFFFFFFFFF*/;
                value >>= 1;
                value &= mask;
                value >>= (pos - 1);
            }
            return value;
        }

        /**
         * Generate a random int between int.MinValue and int.MaxValue.
         * The seed is scrambled before we genereate our number.
         * It adds a multiplier, modulo 2^48.
         * Inspired by the linear congruential pseudorandom number generator algorythm.
         * So we don't really have real randoms there. :)
         * @return The pseudo-random int.
         */
        public override int Next()
        {
            return Process(32);
        }

        /**
         * Generate a random int between 0 (inclusive) and bound (Exclusive).
         * @param bound the pond of int you accept in your result.
         * @return a pseudo-random int between 0 and bound.
         * @see next ();
         */
        public override int Next(int bound)
        {
            if (bound <= 0)
                throw new ArgumentOutOfRangeException();

            int result = Next() % bound;
            return (result < 0 ? result + bound : result);
        }

        /**
         * @see next ();
         * @return A random long.
         */
        public override long NextLong()
        {
            return ((long)(Process(32)) << 32) + Process(32);
        }

        /**
         * Generate a random bool from next bit.
         * @return a random bool.
         */
        public override bool NextBool()
        {
            return (Process(1) != 0);
        }

        /**
         * Generate a random float.
         * Uses the same algorythm than next () but is based on 24 bits and not 48.
         * @return a random float.
         * @see next ();
         */
        public float NextFloat()
        {
            return Process(24) / ((float)(1 << 24));
        }

        /**
         * Generate a random double.
         * Uses the same algorythm than next () but is based on 53 bits and not 48.
         * @return a random double.
         * @see next ();
         */
        public double NextDouble()
        {
            return (((long)(Process(26)) << 27) + Process(27)) * DOUBLE_UNIT;
        }

        public double NextGaussian()
        {

            if (m_haveNextNextGaussian)
            {
                m_haveNextNextGaussian = false;
                return m_nextNextGaussian;
            }

            double v1, v2 , s;
            do
            {
                v1 = 2 * NextDouble() - 1; // between -1 and 1 
                v2 = 2 * NextDouble() - 1; // between -1 and 1 
                s = v1 * v1 + v2 * v2;
            } while (s >= 1 || s == 0);

            double multiplier = Math.Sqrt(-2 * Math.Log(s) / s);
            m_nextNextGaussian = v2 * multiplier;
            m_haveNextNextGaussian = true;

            return v1 * multiplier;
        }
    }

}
