/*
 * Finds the maximum, minimum, sum, average, variance and standard deviation of dictionary values,
 * with overloads for plain dictionaries and lists. Each statistic has one full overload that takes
 * an Accessor to pick the compared or summed quantity out of each value; the shorter overloads
 * pass BasicAccessor, and the list overloads convert with ToDictionary first. Avg builds on Sum,
 * Var builds on Avg, and StdDev builds on Var, so Sum's conversions reach all of them.
 */
using System;
using System.Collections.Generic;

namespace JalbeVio.Stats
{
    /// <summary>
    /// Computes basic statistics over datasets.
    /// </summary>
    public static class StatsProcessor
    {
        /// <summary>
        /// Maps a stored value to the quantity a statistic works on, so one dictionary can be
        /// measured on different fields of its values.
        /// </summary>
        public delegate DataT Accessor<ValueT, DataT>(ValueT data);
        /// <summary>
        /// Identity accessor: with it, DataT equals ValueT, so the value itself is compared or
        /// summed.
        /// </summary>
        public static ValueT BasicAccessor<ValueT>(ValueT value)
        {
            return value;
        }

        /// <summary>
        /// Returns the key and the accessed value of the largest entry; the value in the pair is
        /// what the accessor returned, not the stored value.
        /// </summary>
        public static KeyValuePair<KeyT, DataT> Max<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor) where DataT : System.IComparable<DataT>
        {
            // Null or empty input gives a default pair, with a default key and a default value,
            // instead of throwing.
            if( data == null || data.Count < 1)
            {
                return new KeyValuePair<KeyT, DataT>();
            }

            // Seeds the maximum with the first key; the loop visits that key again, but an equal
            // value never replaces it.
            KeyT currentIndex = FirstKey(data);
            KeyValuePair<KeyT, DataT> currentMax = new KeyValuePair<KeyT, DataT>(currentIndex, accessor(data[currentIndex]));
            foreach(KeyT key in data.Keys)
            {
                DataT currentItem = accessor(data[key]);
                // Strict comparison keeps the first key met among equal maxima; for values {a:3,
                // b:5, c:5} the result is (b, 5).
                if( currentItem.CompareTo(currentMax.Value) > 0 )
                {
                    currentMax = new KeyValuePair<KeyT, DataT>(key, currentItem);
                }
            }

            return currentMax;
        }
        public static KeyValuePair<KeyT, ValueT> Max<KeyT, ValueT> (Dictionary<KeyT, ValueT> data) where ValueT : System.IComparable<ValueT>
        {
            return Max(data, BasicAccessor);
        }
        /// <summary>
        /// The returned pair's key is dropped, so only the maximum value comes back.
        /// </summary>
        public static ValueT Max<ValueT> (List<ValueT> data) where ValueT : System.IComparable<ValueT>
        {
            return Max(data.ToDictionary()).Value;
        }

        /// <summary>
        /// Same scan as Max with the comparison reversed, so ties keep the first key met.
        /// </summary>
        public static KeyValuePair<KeyT, DataT> Min<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor) where DataT : System.IComparable<DataT>
        {
            if (data == null || data.Count < 1)
            {
                return new KeyValuePair<KeyT, DataT>();
            }

            KeyT currentIndex = FirstKey(data);
            KeyValuePair<KeyT, DataT> currentMin = new KeyValuePair<KeyT, DataT>(currentIndex, accessor(data[currentIndex]));
            foreach (KeyT key in data.Keys)
            {
                DataT currentItem = accessor(data[key]);
                if (currentItem.CompareTo(currentMin.Value) < 0)
                {
                    currentMin = new KeyValuePair<KeyT, DataT>(key, currentItem);
                }
            }

            return currentMin;
        }
        public static KeyValuePair<KeyT, ValueT> Min<KeyT, ValueT>(Dictionary<KeyT, ValueT> data) where ValueT : System.IComparable<ValueT>
        {
            return Min(data, BasicAccessor);
        }
        public static ValueT Min<ValueT>(List<ValueT> data) where ValueT : System.IComparable<ValueT>
        {
            return Min(data.ToDictionary()).Value;
        }

        public static double Avg<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor) where DataT : struct, System.IConvertible
        {
            return Avg(data, accessor, 0);
        }
        /// <summary>
        /// defaultAvg is returned when the dictionary has no keys.
        /// </summary>
        public static double Avg<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor, double defaultAvg) where DataT : struct, System.IConvertible
        {
            double avg = defaultAvg;
            if (data.Keys.Count > 0)
            {
                // Sum already converts its total back to DataT, and that total is then turned into
                // a double and divided by the key count; for ints {1, 2}: 3 becomes 3.0, and 3.0 /
                // 2 = 1.5.
                avg = (double)System.Convert.ChangeType(Sum(data, accessor), typeof(double)) / data.Keys.Count;
            }
            return avg;
        }
        public static double Avg<KeyT, ValueT>(Dictionary<KeyT, ValueT> data) where ValueT : struct, System.IConvertible
        {
            return Avg(data, BasicAccessor);
        }
        public static double Avg<ValueT>(List<ValueT> data) where ValueT : struct, System.IConvertible
        {
            return Avg(data.ToDictionary());
        }

        /// <summary>
        /// Adds accessed values as doubles and converts the total to DataT; null data yields zero
        /// in DataT.
        /// </summary>
        public static DataT Sum<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor) where DataT : struct, System.IConvertible
        {
            double sum = 0;
            if( data != null)
            {
                foreach (KeyT key in data.Keys)
                {
                    sum += System.Convert.ToDouble(accessor(data[key]));
                }
            }
            return (DataT)System.Convert.ChangeType(sum, typeof(DataT));
        }
        public static ValueT Sum<KeyT, ValueT>(Dictionary<KeyT, ValueT> data) where ValueT : struct, System.IConvertible
        {
            return Sum(data, BasicAccessor);
        }
        public static ValueT Sum<ValueT>(List<ValueT> data) where ValueT : struct, System.IConvertible
        {
            return Sum(data.ToDictionary());
        }

        /// <summary>
        /// Population variance: E(X²) is weighted by the frequency of each distinct value, then the
        /// squared mean is subtracted.
        /// </summary>
        public static double Var<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor) where DataT : struct, System.IConvertible
        {
            double avg = Avg(data, accessor);
            double variance = 0;
            Dictionary<DataT, int> counting = new Dictionary<DataT, int>();

            if( data != null )
            {
                // variance computed as E(X²)-E(X)²

                foreach (KeyT key in data.Keys)
                {
                    // Counts how often each distinct accessed value occurs, so each squared value
                    // is weighted by its frequency.
                    DataT value = accessor(data[key]);
                    if (!counting.ContainsKey(value))
                    {
                        counting.Add(value, 0);
                    }
                    counting[value]++;
                }
                foreach(DataT diffValue in counting.Keys)
                {
                    // uX value
                    double numUxi = (double)System.Convert.ChangeType(diffValue, typeof(double));
                    // P(x=uX)
                    double probaUxi = 0;
                    if (data.Count > 0)
                    {
                        // Frequency over the total entry count gives P(X = x).
                        probaUxi = (double)counting[diffValue] / (double)data.Count;
                    }
                    variance += probaUxi * numUxi * numUxi; 
                }
            }
            // For values 1, 2, 2: the mean is 5/3 and E(X²) = 1/3·1 + 2/3·4 = 3, so the variance
            // is 3 − 25/9 = 2/9.
            return variance-(avg*avg);
        }
        public static double StdDev<KeyT, ValueT, DataT>(Dictionary<KeyT, ValueT> data, Accessor<ValueT, DataT> accessor) where DataT : struct, System.IConvertible
        {
            // Square root of the population variance from Var.
            return System.Math.Sqrt(Var(data, accessor));
        }
        public static double StdDev<KeyT, ValueT>(Dictionary<KeyT, ValueT> data) where ValueT : struct, System.IConvertible
        {
            return StdDev(data, BasicAccessor);
        }
        public static double StdDev<ValueT>(List<ValueT> data) where ValueT : struct, System.IConvertible
        {
            return StdDev(data.ToDictionary());
        }

        // PRIVATE FUNCTIONS //

        /// <summary>
        /// Returns the first key of the dictionary.
        /// </summary>
        private static KeyT FirstKey<KeyT, ValueT>(Dictionary<KeyT, ValueT> data)
        {
            // Copies the keys into a list and takes index 0, which is the first key the dictionary
            // enumerates.
            List<KeyT> keysList = new List<KeyT>(data.Keys);
            return keysList[0];
        }
    }
}
