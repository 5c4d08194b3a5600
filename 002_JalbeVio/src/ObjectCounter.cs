/*
 * Counts live instances per type and reports how the counts changed since an earlier snapshot
 * taken for a given reference object. XKBehaviour adds an instance on Awake and removes it on
 * OnDestroy. All three operations do nothing while Active is false, which is the starting state.
 * Counts are held in two parallel lists that share one index per type, and snapshots are stored
 * per reference in a hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace JalbeVio
{
    public static class ObjectCounter
    {
        static bool s_Active = false;
        public static bool Active { set { s_Active = value; } }

        /// <summary>
        /// Parallel to s_Counters: index i of both lists describes the same type, and neither list
        /// ever shrinks.
        /// </summary>
        static List<Type> s_CountersType = new List<Type>();
        static List<int> s_Counters = new List<int>();

        /// <summary>
        /// Maps each reference object to a Pair holding copies of both lists as they were at its
        /// last call.
        /// </summary>
        static Hashtable s_RefCounters = new Hashtable();

        public static void AddInstance(Type t)
        {
            if(!s_Active)
                return;
            if (s_CountersType.Contains(t))
            {
                int index = s_CountersType.IndexOf(t);
                ++s_Counters[index];
                return;
            }

            s_CountersType.Add(t);
            s_Counters.Add(1);
        }

        public static void RemoveInstance(Type t)
        {
            if(!s_Active)
                return;
            // Types that were never added are ignored rather than given a negative entry.
            if (s_CountersType.Contains(t))
            {
                int index = s_CountersType.IndexOf(t);
                --s_Counters[index];
            }
        }

        public static void DisplayCountersSinceLastCall(object reference, bool log = true)
        {
            if(!s_Active)
            {
                XKLog.Log("Object", "ObjectCounter is not activated");
                return;
            }

            if (log)
            {
                Pair<List<Type>, List<int>> refC = null;
                if(reference != null && s_RefCounters.ContainsKey(reference))
                    refC = (Pair<List<Type>, List<int>>)s_RefCounters[reference];

                StringBuilder builder = new StringBuilder();
                int total = 0;
                int totalDiff = 0;
                for (int i = 0; i < s_Counters.Count; ++i)
                {
                    // Starts as the current count and becomes the change since the snapshot: 5 now
                    // and 3 saved gives 2. A type missing from the snapshot reports its whole
                    // count.
                    int diff = s_Counters[i];
                    total += diff;

                    if(refC != null && refC.A.Contains(s_CountersType[i]))
                    {
                        int index = refC.A.IndexOf(s_CountersType[i]);
                        diff -= refC.B[index];
                    }
                    totalDiff += diff;
                    if (diff != 0)
                    {
                        builder.Append(string.Format("ObjCount: {1}, \t\t Type :{0}\n", s_CountersType[i], diff.ToString()));
                    }
                }
                // The header is inserted last because the totals are known only after the loop;
                // Total sums current counts, and Diff sums the changes.
                builder.Insert(0, string.Format("Counters for {0} - Total:{1} - Diff:{2}\n", reference, total.ToString(), totalDiff));
                XKLog.Log("Object", builder.ToString());
            }

            // The snapshot is taken even when log is false, so a silent call sets a new baseline;
            // a null reference never stores one.
            if(reference != null)
            {
                Pair<List<Type>, List<int>> tmp = new Pair<List<Type>, List<int>>();
                tmp.A = new List<Type>(s_CountersType);
                tmp.B = new List<int>(s_Counters);
                s_RefCounters[reference] = tmp;
            }
        }
    }
}
