/*
 * Produces pseudo-random numbers with the middle-square method: the seed is squared, and the
 * digits left after a third of them are cut from each end are read back as the result. The seed
 * comes from the current time or from the caller, and the range, byte, IP and fractional helpers
 * all start from the same squaring step. Each draw keeps its middle digits as the next seed.
 */
using System;
using System.Net;

namespace Network
{
    /// <summary>
    /// Generate pseudo random numbers, and IP address.
    /// </summary>
    public class RandomIpGenerator
    {
        /// <summary>
        /// random seed
        /// </summary>
        private long seed;
	     /// <summary>
	     /// initialization, create the seed from the current time
	     /// </summary>
	     public RandomIpGenerator()
	     {
             // The time parts are joined without padding. For example, day 5, hour 14, minute 3,
             // second 9 and millisecond 42 give "5143942".
             string str;

             str = DateTime.Now.Day.ToString();
             str += DateTime.Now.Hour.ToString();
             str += DateTime.Now.Minute.ToString();
             str += DateTime.Now.Second.ToString();
             str += DateTime.Now.Millisecond.ToString();

             seed = Int64.Parse(str);
	     }
        /// <summary>
        /// initialization, input one number as seed
        /// </summary>
        public RandomIpGenerator(long st_seed)
        {
            seed = st_seed;
        }

        /// <summary>
        /// generate one random number
        /// </summary>
	     public long NextValue()
	     {
             int i;
             long _int;

             _int = seed;

             _int = _int * _int;

             string _str = _int.ToString();

             // k is a third of the digit count, rounded down. The loop keeps indices k up to, but
             // not including, Length - k.
             int k = _str.Length / 3;

             string _seed = "";
             // For example, seed 1234 squares to 1522756, which has seven digits, so k is 2.
             // Indices 2 to 4 give "227", so the result is 227.
             for (i = k; i < _str.Length - k; i++)
             {
                 _seed += _str[i];
             }

             _int = Int64.Parse(_seed);
             seed = _int;

             return _int;
	    }

        /// <summary>
        /// generate one random number that is smaller than up
        /// </summary>
        public long NextBelow(long up)
        {
            int i;
            long _int;

            // A limit at or below zero returns -1, so callers can't tell it apart from a drawn value.
            if (up > 0)
            {
                _int = seed;

                _int = _int * _int;

                string _str = _int.ToString();

                int k = _str.Length / 3;

                string _seed = "";
                for (i = k; i < _str.Length - k; i++)
                {
                    _seed += _str[i];
                }

                _int = Int64.Parse(_seed);
                seed = _int;

                return _int % up;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// generate one random number between low and high
        /// </summary>
        public long NextInRange(long low, long high)
        {
            int i;
            long _int;

            // Equal bounds skip the squaring and return the bound itself.
            if (low == high)
            {
                return low;
            }

            // Only non-negative bounds with low at or below high are accepted; anything else
            // returns -1.
            if (low >= 0 && high >= 0 && low <= high)
            {
                _int = seed;

                _int = _int * _int;

                string _str = _int.ToString();

                int k = _str.Length / 3;

                string _seed = "";
                for (i = k; i < _str.Length - k; i++)
                {
                    _seed += _str[i];
                }

                _int = Int64.Parse(_seed);
                seed = _int;

                // The result falls from low up to, but not including, high. For example, 227 with
                // bounds 10 and 20 gives 227 % 10 + 10 = 17.
                return _int % (high - low) + low;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// generate one random ip
        /// </summary>
        public IPAddress NextIpAddress(long low,long high)
        {
            long _value = NextInRange(low, high);

            // The value is split into four base-256 digits, since 16777216 is 256³ and 65536 is
            // 256².
            long _c0 = _value / 16777216;
            long _c1 = (_value % 16777216) / 65536;
            // For example, 16777216 + 2·65536 + 3·256 + 4 gives 1, 2, 3 and 4, which parse as
            // 1.2.3.4.
            long _c2 = (_value - (_c0 * 256 * 256 * 256) - (_c1 * 256 * 256)) / 256;
            long _c3 = _value - (_c0 * 256 * 256 * 256) - (_c1 * 256 * 256) - (_c2 * 256);

            string _str = _c0.ToString() + "." + _c1.ToString() + "." + _c2.ToString() + "." + _c3.ToString();

            return IPAddress.Parse(_str);
        }

        /// <summary>
        /// create a random byte array
        /// </summary>
        /// <param name="buffer"></param>
        public void FillRandomBytes(byte[] buffer)
        {
            long _int = 0;

            // The chain starts from NextValue. Each byte then squares the value left by the
            // previous byte, so the bytes depend on their order.
            _int = NextValue() % 255;

            for (int _cursor = 0; _cursor < buffer.Length; _cursor++)
            {
                _int = _int * _int;

                string _str = _int.ToString();
                int k = _str.Length / 3;
                string _seed = "";
                for (int i = k;i < _str.Length - k;i++)
                {
                    _seed += _str[i];
                }

                _int = Int64.Parse(_seed);

                // Every byte is at most 254. For example, 227 squares to 51529, k is 1, and the
                // middle digits "152" are stored.
                _int = _int % 255;

                buffer[_cursor] = (byte)_int;
            }
        }

         /// <summary>
        /// create a random parameter
        /// </summary>
        public double NextDouble()
        {
            long _int;

            // The draw comes from NextInRange, so it falls from 0 up to, but not including, 100000
            // before it is squared again.
            _int = NextInRange(0, 100000);

            if (_int==100000)
            {
                return 1;
            }

            _int = _int * _int;

            string _str = _int.ToString();

            int k = _str.Length / 3;

            string _seed = "0.";
            for (int i = k; i < _str.Length - k; i++)
            {
                _seed += _str[i];
            }

            return Double.Parse(_seed, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
