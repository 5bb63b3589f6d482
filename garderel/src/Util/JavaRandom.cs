/*
 * Produces pseudo-random ints, longs, bools, floats, doubles and normal deviates from one 48-bit
 * linear congruential state. Every draw goes through Process, which advances the state once and
 * returns its top bits, so a given seed always yields the same sequence. Gaussian values come in
 * pairs, and the second is cached until the next call or a reseed.
 */
using System;

// Random number generators
namespace Util
{
    public class JavaRandom : IRandom
    {

        #region private variable
        private const long MULTIPLIER = 0x5DEECE66DL;
        private const long ADDEND = 0xBL;
        private const long MASK = (1L << 48) - 1;
        private const double DOUBLE_UNIT = 1.0 / (1L << 53);
        #endregion

        #region private predict
        private static readonly object m_global = new object();
        /// <summary>
        /// Shared by all instances and changed only under m_global, so constructors running at the
        /// same time still get distinct seeds.
        /// </summary>
        private static long m_seedUniquifier = 8682522807148012L;
        #endregion

        #region field
        private long m_seed;
        private long m_startSeed;
        private bool m_haveNextNextGaussian = false;
        private double m_nextNextGaussian;

        public override long persudoSeed { get { return m_startSeed; } }
        #endregion

        #region API
        public JavaRandom()
        {
            lock (m_global)
            {
                // Each construction advances the shared value, and the XOR with the clock ticks
                // makes seeds differ between runs too.
                m_seedUniquifier *= 181783497276652981L;
                SetSeed(m_seedUniquifier ^ System.DateTime.Now.Ticks);
            }
        }
        public JavaRandom(long seed)
        {
            SetSeed(seed);
        }
        #endregion

        #region private function
        private void SetSeed(long seed)
        {
            // Keeps the seed as given for persudoSeed, then scrambles it and keeps only the low 48
            // bits. It also drops any cached Gaussian so the new sequence starts clean.
            m_startSeed = seed;
            m_seed = (seed ^ MULTIPLIER) & MASK;
            m_haveNextNextGaussian = false;
        }
        private int Process(int bits)
        {
            // For bits = 32 the shifted value can reach 2^32 - 1, which the int cast wraps
            // negative, so Next covers the whole int range.
            m_seed = (m_seed * MULTIPLIER + ADDEND) & MASK;
            return (int)RightMove(m_seed, (48 - bits));
        }
        #endregion

        #region static function
        public static long RightMove(long value, int pos)
        {
            // Logical right shift: shifting once and then clearing the sign bit stops sign
            // extension before the remaining pos - 1 shifts. A pos of 0 returns the value
            // unchanged.
            if (pos != 0)
            {
                value >>= 1;
                value &= long.MaxValue;
                value >>= (pos - 1);
            }
            return value;
        }
        #endregion

        #region IRandom implement

        /// <summary>
        /// [int.MinValue, int.MaxValue]
        /// </summary>
        public override int Next()
        {
            return Process(32);
        }
        /// <summary>
        /// [0, bound)
        /// </summary>
        public override int Next(int bound)
        {
            if (!(bound > 0))
                throw new ArgumentOutOfRangeException();
            int r = Process(31);
            int m = bound - 1;
            // Power of two: (bound * r) >> 31 keeps the top bits of r. For example, bound 8 and r
            // = 2^31 - 1 give 7.
            if ((bound & m) == 0)
                r = (int)((bound * (long)r) >> 31);
            else
            {
                // u - r is the start of the block of bound values that holds u. When that block
                // would run past int.MaxValue, adding m overflows negative and a new value is
                // drawn, which keeps every result equally likely.
                for (int u = r; u - (r = u % bound) + m < 0; u = Process(31)) ;
            }
            return r;
        }
        /// <summary>
        /// [long.MinValue, long.MaxValue]
        /// </summary>
        public override long NextLong()
        {
            return ((long)(Process(32)) << 32) + Process(32);
        }
        /// <summary>
        /// [false, true]
        /// </summary>
        public override bool NextBool()
        {
            return Process(1) != 0;
        }
        /// <summary>
        /// [0.0f, 1.0f)
        /// </summary>
        public float NextFloat()
        {
            return Process(24) / ((float)(1 << 24));
        }
        /// <summary>
        /// [0.0d, 1.0d)
        /// </summary>
        public double NextDouble()
        {
            // 26 + 27 = 53 random bits, scaled by 2^-53 into [0, 1).
            return (((long)(Process(26)) << 27) + Process(27)) * DOUBLE_UNIT;
        }
        /// <summary>
        /// (μ，σ2)
        /// </summary>
        public double NextGaussian()
        {
            if (m_haveNextNextGaussian)
            {
                m_haveNextNextGaussian = false;
                return m_nextNextGaussian;
            }
            else
            {
                double v1, v2, v3;
                // Polar method: points are redrawn until they lie strictly inside the unit circle
                // and off the origin, where Log(v3) is undefined. Each accepted point yields two
                // normal values.
                do
                {
                    v1 = 2 * NextDouble() - 1;
                    v2 = 2 * NextDouble() - 1;
                    v3 = v1 * v1 + v2 * v2;
                } while (v3 >= 1 || v3 == 0);

                double multiplier = Math.Sqrt(-2 * Math.Log(v3) / v3);
                m_nextNextGaussian = v2 * multiplier;
                m_haveNextNextGaussian = true;
                return v1 * multiplier;
            }
        }
        #endregion
    }
}
