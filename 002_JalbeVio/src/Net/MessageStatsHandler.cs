/*
 * Collects per-message-type traffic counts and sizes while active, then turns them into summary
 * statistics shown either as a text report or as a sortable on-screen grid. AddMessageEntry files
 * each message's size under its runtime type, and ComputeStats fills each entry's total and
 * average and builds a snapshot with per-type min, max and standard deviation. OnExternalGUI
 * recomputes that snapshot at most once per second into shared fields, sorts it and draws it,
 * while header buttons change the sort. Sort comparisons are built once in the constructor and
 * read the current sort order on every comparison.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using JalbeVio;
using JalbeVio.Context;
using JalbeVio.Context.Message;
using JalbeVio.Stats;

namespace JalbeVio.Net
{
    public class MessageStatsHandler : XKObject
    {
        #region INTERNAL ENUMERATIONS
        /// <summary>
        /// Column a grid header button can sort by; None only marks that no header was clicked and
        /// has no comparison registered, so it must never reach RefreshSort.
        /// </summary>
        private enum ESortCategory
        {
            Type,
            Sent,
            Received,
            SentAndReceived,
            TotalBandwidth,
            AverageBandwidth,
            StandardDeviation,

            None
        }

        private enum ESortOrder
        {
            Ascending,
            Descending
        }
        #endregion

        #region INTERNAL CLASS
        /// <summary>
        /// Raw record for one message type: counts are updated on every message, while TotalSize
        /// and AverageSize stay stale until ComputeStats recomputes them from Sizes.
        /// </summary>
        public class MessageStatsEntry
        {
            public int SentCount;
            public int ReceivedCount;
            public int TotalSize;
            /// <summary>
            /// Every recorded size is kept, so memory grows with the number of messages for as long
            /// as recording stays active.
            /// </summary>
            public List<int> Sizes = new List<int>();
            /// <summary>
            /// NaN until the first ComputeStats, so anything that reads it before then sorts or
            /// prints NaN.
            /// </summary>
            public double AverageSize = double.NaN;

            /// <summary>
            /// Each call adds one size and bumps exactly one counter, so SentCount + ReceivedCount
            /// always equals Sizes.Count.
            /// </summary>
            public void AddOccurence(int size, bool sent)
            {
                Sizes.Add(size);
                if (sent)
                    ++SentCount;
                else
                    ReceivedCount++;
            }

            /// <summary>
            /// Static accessors in the shape StatsProcessor's dictionary Sum and Max overloads take
            /// as selectors.
            /// </summary>
            public static int GetTotalSize(MessageStatsEntry entry)
            {
                return entry.TotalSize;
            }

            public static double GetAverageSize(MessageStatsEntry entry)
            {
                return entry.AverageSize;
            }

            public static int GetSentCount(MessageStatsEntry entry)
            {
                return entry.SentCount;
            }

            public static int GetReceivedCount(MessageStatsEntry entry)
            {
                return entry.ReceivedCount;
            }
        }
        #endregion

        #region INTERNAL DELEGATES
        /// <summary>
        /// Extracts one comparable key from a type/entry pair; GetComparisonFromAccessor turns it
        /// into a list comparison.
        /// </summary>
        private delegate T ComparableAccessor<T>(KeyValuePair<Type, MessageStatsEntry> pair) where T : IComparable<T>;
        #endregion

        #region PRIVATE CONSTANTS
        /// <summary>
        /// Multiplied into every comparison result: -1 reverses it for descending order, and 1 is
        /// the fallback for an unhandled order.
        /// </summary>
        private const int c_AscCoef = 1;
        private const int c_DescCoef = -1;
        private const int c_DefaultCoef = 1;
        /// <summary>
        /// Minimum seconds between two grid snapshots in OnExternalGUI.
        /// </summary>
        private const float c_StatsUpdateTimer = 1f;
        #endregion

        #region PRIVATE MEMBERS
        private ContextManager m_ContextManager;
        /// <summary>
        /// Live per-type accumulation; ComputeStats also writes TotalSize and AverageSize back into
        /// these same entry objects.
        /// </summary>
        private Dictionary<Type, MessageStatsEntry> m_RawStats = new Dictionary<Type, MessageStatsEntry>();
        private SNetworkTrafficStats m_Stats;
        /// <summary>
        /// Sorted copy of the last snapshot that the grid draws; it stays null until the first
        /// refresh, and DisplayGUI draws no table while it is null.
        /// </summary>
        private List<KeyValuePair<Type, MessageStatsEntry>> m_StatsList;
        /// <summary>
        /// Start time subtracted from Time.time to get the elapsed seconds used in the per-second
        /// rates.
        /// </summary>
        private float m_ActivationTime;
        /// <summary>
        /// Filled once in the constructor with one comparison per sortable category.
        /// </summary>
        private Dictionary<ESortCategory, Comparison<KeyValuePair<Type, MessageStatsEntry>>> m_Comparisons = new Dictionary<ESortCategory, Comparison<KeyValuePair<Type, MessageStatsEntry>>>();
        /// <summary>
        /// Negative means no snapshot yet, which forces a refresh on the first visible frame.
        /// </summary>
        private float m_LastUpdate = -1f;
        /// <summary>
        /// Defaults to Type (the first enum value) with Ascending order, so the first grid is
        /// sorted by type name, A to Z.
        /// </summary>
        private ESortCategory m_SortCategory;
        private ESortOrder m_SortType;
        private bool m_IsActive = false;
        private bool m_ShowGUI;
        #endregion

        #region INTERNAL STRUCTURE
        /// <summary>
        /// Snapshot produced by ComputeStats, where the dictionaries are keyed by message type and
        /// filled only for types already recorded.
        /// </summary>
        public struct SNetworkTrafficStats
        {
            public float ActivationTime;

            public int SentMessageCount;
            public int ReceivedMessageCount;
            public int TotalUsedBandwidth;
            public double AveragUsedBandwith;

            public KeyValuePair<Type, int> TotalBiggestMessage;
            public KeyValuePair<Type, double> AverageBiggestMessage;
            
            public Dictionary<Type, int> MaxSizes;
            public Dictionary<Type, int> MinSizes;
            public Dictionary<Type, double> SizesStdDev;

            /// <summary>
            /// A new dictionary, but it holds the same MessageStatsEntry objects as m_RawStats, so
            /// later messages still change the entries seen through it.
            /// </summary>
            public Dictionary<Type, MessageStatsEntry> Data;
        }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Registers one comparison per category, each pairing a key accessor with the shared order
        /// coefficient.
        /// </summary>
        public MessageStatsHandler(ContextManager manager)
        {
            m_ContextManager = manager;
            m_Comparisons.Add(ESortCategory.Type, GetComparisonFromAccessor<string>(TypeName));
            m_Comparisons.Add(ESortCategory.Sent, GetComparisonFromAccessor<int>(SentCount));
            m_Comparisons.Add(ESortCategory.Received, GetComparisonFromAccessor<int>(ReceivedCount));
            m_Comparisons.Add(ESortCategory.SentAndReceived, GetComparisonFromAccessor<int>(SentAndReceivedCount));
            m_Comparisons.Add(ESortCategory.TotalBandwidth, GetComparisonFromAccessor<int>(TotalBandwidth));
            m_Comparisons.Add(ESortCategory.AverageBandwidth, GetComparisonFromAccessor<double>(AverageBandwidth));
            m_Comparisons.Add(ESortCategory.StandardDeviation, GetComparisonFromAccessor<double>(StandardDeviation));
        }
        #endregion

        #region PUBLIC INTERFACE
        public override void Update()
        {
            base.Update();

            // The overlay can be toggled with the quote key only while recording is active.
            if (Uninput.KeysDown.Contains(KeyCode.Quote) && IsActive)
                m_ShowGUI = !m_ShowGUI;
        }

        /// <summary>
        /// Silently ignores messages while inactive and logs a warning for a null message. Entries
        /// are keyed by the runtime type, so subclasses are counted apart from their base.
        /// </summary>
        internal void AddMessageEntry(MessageBase msg, int size, bool sent)
        {
            if (!IsActive) return;

            if (msg == null)
            {
                XKLog.Log("Warning", "AddMessageEntry: null message");
                return;
            }

            Type msgType = msg.GetType();

            if (!m_RawStats.ContainsKey(msgType))
                m_RawStats.Add(msgType, new MessageStatsEntry());
            m_RawStats[msgType].AddOccurence(size, sent);
        }

        /// <summary>
        /// Recomputes every entry's total and average in place, then aggregates them. Totals are
        /// summed over entries after that loop, so they use the fresh values.
        /// </summary>
        public SNetworkTrafficStats ComputeStats()
        {
            SNetworkTrafficStats stats = new SNetworkTrafficStats();
            stats.MaxSizes = new Dictionary<Type, int>();
            stats.MinSizes = new Dictionary<Type, int>();
            stats.SizesStdDev = new Dictionary<Type, double>();

            foreach (var type in m_RawStats.Keys)
            {
                MessageStatsEntry entry = m_RawStats[type];

                entry.TotalSize = StatsProcessor.Sum(entry.Sizes);
                entry.AverageSize = StatsProcessor.Avg(entry.Sizes);

                stats.MaxSizes.Add(type, StatsProcessor.Max(entry.Sizes));
                stats.MinSizes.Add(type, StatsProcessor.Min(entry.Sizes));
                stats.SizesStdDev.Add(type, StatsProcessor.StdDev(entry.Sizes));
            }

            // Elapsed seconds since activation, later used as the divisor for bytes per second.
            stats.ActivationTime = Time.time - m_ActivationTime;
            stats.SentMessageCount = StatsProcessor.Sum(m_RawStats, MessageStatsEntry.GetSentCount);
            stats.ReceivedMessageCount = StatsProcessor.Sum(m_RawStats, MessageStatsEntry.GetReceivedCount);
            stats.TotalUsedBandwidth = StatsProcessor.Sum(m_RawStats, MessageStatsEntry.GetTotalSize);
            // Float division, so with no messages at all this gives NaN rather than throwing.
            // Example: 3000 bytes over 5 sent and 7 received messages gives 250.
            stats.AveragUsedBandwith = (float)stats.TotalUsedBandwidth / (float)(stats.SentMessageCount + stats.ReceivedMessageCount);
            // Type with the largest summed size; the next line picks the type with the largest
            // mean size.
            stats.TotalBiggestMessage = StatsProcessor.Max(m_RawStats, MessageStatsEntry.GetTotalSize);
            stats.AverageBiggestMessage = StatsProcessor.Max(m_RawStats, MessageStatsEntry.GetAverageSize);
            stats.Data = new Dictionary<Type, MessageStatsEntry>(m_RawStats);
            return stats;
        }

        /// <summary>
        /// Copies every key/value pair into a new list, because a dictionary cannot be sorted and
        /// List.Sort can.
        /// </summary>
        public static List<KeyValuePair<T, U>> Dictionary2List<T, U>(Dictionary<T, U> dict)
        {
            List<KeyValuePair<T, U>> list = new List<KeyValuePair<T, U>>();

            foreach (var key in dict.Keys)
                list.Add(new KeyValuePair<T, U>(key, dict[key]));
            return list;
        }
        #endregion

        #region STRING SERIALIZATION
        /// <summary>
        /// Builds a text report from a fresh snapshot, with rows always ordered by total bandwidth,
        /// largest first, regardless of the grid's current sort.
        /// </summary>
        public override string ToString()
        {
            SNetworkTrafficStats stats = ComputeStats();
            List<KeyValuePair<Type, MessageStatsEntry>> sortedList = Dictionary2List(stats.Data);
            // Comparisons read m_SortType on every call, so the report forces descending order for
            // its own sort and then restores the user's choice. The category is passed directly,
            // so m_SortCategory is untouched.
            ESortOrder previousSortType = m_SortType;
            m_SortType = ESortOrder.Descending;
            RefreshSort(sortedList, ESortCategory.TotalBandwidth);
            m_SortType = previousSortType;

            StringBuilder str = new StringBuilder();
            int messageCount = stats.SentMessageCount + stats.ReceivedMessageCount;
            // Percentage of messages that were sent. Example: 30 sent out of 120 gives 25.00; with
            // zero messages the float division gives NaN.
            float sentRatio = 100f * stats.SentMessageCount / messageCount;
            // Integer bytes divided by float seconds. Example: 5000 bytes over 2.5s gives 2000
            // b/s.
            float usedBandwidthPerSecond = stats.TotalUsedBandwidth / stats.ActivationTime;
            
            str.Append("\n===================== NETWORK STATS =====================\n\n");
            if (m_ContextManager != null && m_ContextManager.LocalUser != null)
                str.Append("This application is" + (m_ContextManager.LocalUser.IsServer? "" : " not") + " the server.\n");
            str.Append("There are " + m_ContextManager.Contextes.Count + " players.\n");
            
            str.AppendFormat("{0} messages sent, {1} messages received (total: {2} messages, {3}% sent).\n",
                stats.SentMessageCount, stats.ReceivedMessageCount, messageCount, sentRatio.ToString("0.00"));
            str.AppendFormat("Bandwidth use: {0} bytes over {1}s - {2} b/messages - {3} b/s.\n",
                stats.TotalUsedBandwidth, stats.ActivationTime.ToString("0.00"), stats.AveragUsedBandwith.ToString("0.00"), usedBandwidthPerSecond.ToString("0.00"));
            str.AppendFormat("The message that used the most bandwidth is {0} with {1} bytes in total.\n",
                stats.TotalBiggestMessage.Key, stats.TotalBiggestMessage.Value);
            str.AppendFormat("The message that has the biggest average size is {0} with {1} bytes/message.\n\n",
                stats.AverageBiggestMessage.Key, stats.AverageBiggestMessage.Value.ToString("0.00"));

            str.Append("+----------------------------------------+-------------------+-----------------------------+---------------------------+\n");
            str.Append("|                  Type                  |  Sent / Received  |  Total / Average Bandwidth  |  Min / Max / StdDev Size  |\n");
            str.Append("+----------------------------------------+-------------------+-----------------------------+---------------------------+\n");
            for (int i = 0; i < sortedList.Count; ++i)
            {
                Type t = sortedList[i].Key;
                MessageStatsEntry entry = sortedList[i].Value;

                // Paddings keep each row aligned with the fixed-width border lines; a type name
                // longer than 38 characters pushes its row wider.
                str.AppendFormat("| {0} | {1} / {2} | {3} / {4} | {5} / {6} / {7} |\n",
                    t.ToString().PadRight(38),
                    entry.SentCount.ToString().PadLeft(7), entry.ReceivedCount.ToString().PadRight(7),
                    entry.TotalSize.ToString().PadLeft(12), entry.AverageSize.ToString("0.00").PadRight(12),
                    stats.MinSizes[t].ToString().PadLeft(6), stats.MaxSizes[t].ToString().PadLeft(6), stats.SizesStdDev[t].ToString("0.00").PadRight(7));
                str.Append("+----------------------------------------+-------------------+-----------------------------+---------------------------+\n");
            }
            str.Append("\n=========================================================\n");
            return str.ToString();
        }

        /// <summary>
        /// Draws the cached m_Stats and m_StatsList and never recomputes them, so values can lag
        /// behind by up to c_StatsUpdateTimer seconds.
        /// </summary>
        public void DisplayGUI()
        {
            // This grid setting is reverted at the end of the method, so the call must stay paired
            // with RevertItemCount.
            GUIHelper.SetItemCount(GUIHelper.EItemCount.W06_H15);

            if (m_StatsList != null)
            {
                int i;
                // At most one header click is applied per frame. If several buttons report true,
                // the last one checked wins.
                ESortCategory wantedSortCat = ESortCategory.None;

                //Header
                if (GUIHelper.Button(0, 0, "Type"))
                    wantedSortCat = ESortCategory.Type;
                if (GUIHelper.Button(1, 0, "Sent / Received / Total"))
                    wantedSortCat = ESortCategory.SentAndReceived;
				if (GUIHelper.Button(2, 0, "Total Bandwidth"))
					wantedSortCat = ESortCategory.TotalBandwidth;
                if (GUIHelper.Button(3, 0, "Min / Max / Avg Bandwidth"))
                    wantedSortCat = ESortCategory.AverageBandwidth;
                if (GUIHelper.Button(4, 0, "Bandwitdh Standard deviation"))
                    wantedSortCat = ESortCategory.StandardDeviation;

                // Sorting happens here, before the body is drawn, so a click shows its new order
                // in the same frame.
                if (wantedSortCat != ESortCategory.None)
                    SwitchSortCategory(wantedSortCat);

                //Body
                int bodyOffset = 1;
                // Row 0 is the header, so the body shows at most 14 types and hides any extra
                // ones.
                for (i = 0; i < m_StatsList.Count && i < 14; ++i)
                {
                    Type t = m_StatsList[i].Key;
                    MessageStatsEntry entry = m_StatsList[i].Value;

                    GUIHelper.Box(0, bodyOffset + i, t.ToString());
                    GUIHelper.Box(1, bodyOffset + i,
                        entry.SentCount + " / " + entry.ReceivedCount + " / " + (entry.SentCount + entry.ReceivedCount));
                    GUIHelper.Box(2, bodyOffset + i, entry.TotalSize.ToString());
					GUIHelper.Box(3, bodyOffset + i, 
                        m_Stats.MinSizes[t] +  " / " + m_Stats.MaxSizes[t] + " / " + entry.AverageSize.ToString("0.00"));
                    GUIHelper.Box(4, bodyOffset + i, 
                        m_Stats.SizesStdDev[t].ToString("0.00"));
                }

                // Summary column 5 repeats the snapshot totals that ToString prints.
                int messageCount = m_Stats.SentMessageCount + m_Stats.ReceivedMessageCount;
                float usedBandwidthPerSecond = m_Stats.TotalUsedBandwidth / m_Stats.ActivationTime;
                GUIHelper.Box(5, 0, "Messages: " + messageCount);
                GUIHelper.Box(5, 1, "Received: " + m_Stats.ReceivedMessageCount);
                GUIHelper.Box(5, 2, "Sent: " + m_Stats.SentMessageCount);
                GUIHelper.Box(5, 3, "Used Bandwidth: " + m_Stats.TotalUsedBandwidth);
                GUIHelper.Box(5, 4, "Bandwidth / message: " + m_Stats.AveragUsedBandwith.ToString("0.00"));
                GUIHelper.Box(5, 5, "Bandwidth / s: " + usedBandwidthPerSecond.ToString("0.00"));
                GUIHelper.Box(5, 6, m_Stats.TotalBiggestMessage.Key + "\n" + m_Stats.TotalBiggestMessage.Value);
                GUIHelper.Box(5, 7, m_Stats.AverageBiggestMessage.Key + "\n" + m_Stats.AverageBiggestMessage.Value.ToString("0.00"));
            }

            GUIHelper.RevertItemCount();
        }

        /// <summary>
        /// Runs the refresh-then-draw cycle only while recording is active and the overlay is
        /// toggled on. The snapshot is rebuilt at most once per c_StatsUpdateTimer, and the current
        /// sort is reapplied to the new list.
        /// </summary>
        public void OnExternalGUI()
        {
            if (IsActive && m_ShowGUI)
            {
                if (m_LastUpdate < 0f || Time.time >= m_LastUpdate + c_StatsUpdateTimer)
                {
                    m_Stats = ComputeStats();
                    m_StatsList = Dictionary2List(m_Stats.Data);
                    RefreshSort();
                    m_LastUpdate = Time.time;
                }
                DisplayGUI();
            }
        }
        
        /// <summary>
        /// Clicking the current column flips its order. Clicking a new column starts Type ascending
        /// and every other column descending. Example: TotalBandwidth descending, then click
        /// TotalBandwidth, and it becomes ascending.
        /// </summary>
        private void SwitchSortCategory(ESortCategory cat)
        {
            // The flip happens first and is overwritten below when the category changes, so only a
            // repeated click keeps the flipped order.
            m_SortType = m_SortType == ESortOrder.Ascending ? ESortOrder.Descending : ESortOrder.Ascending;
            if (m_SortCategory != cat)
                m_SortType = cat == ESortCategory.Type ? ESortOrder.Ascending : ESortOrder.Descending;
            m_SortCategory = cat;
            RefreshSort();
        }

        /// <summary>
        /// Requires m_StatsList to be non-null, which OnExternalGUI guarantees before any header
        /// click can reach this.
        /// </summary>
        private void RefreshSort()
        {
            RefreshSort(m_StatsList, m_SortCategory);
        }

        /// <summary>
        /// Sorts in place with the registered comparison for the category, which fails for a
        /// category without one, such as None.
        /// </summary>
        private void RefreshSort(List<KeyValuePair<Type, MessageStatsEntry>> list, ESortCategory cat)
        {
            list.Sort(m_Comparisons[cat]);
        }
        #endregion

        #region SORT "CONTROLLER"
        /// <summary>
        /// Read inside every comparison call, so changing m_SortType between sorts changes the
        /// order without rebuilding comparisons.
        /// </summary>
        private int SortTypeCoef
        {
            get
            {
                switch (m_SortType)
                {
                case ESortOrder.Ascending:
                    return c_AscCoef;
                case ESortOrder.Descending:
                    return c_DescCoef;
                default:
                    XKLog.Log("Warning", "SortTypeCoef: Unhandled sort type: " + m_SortType);
                    return c_DefaultCoef;
                }
            }
        }

        private Comparison<KeyValuePair<Type, MessageStatsEntry>> GetComparisonFromAccessor<T>(ComparableAccessor<T> accessor) where T : IComparable<T>
        {
            return delegate(KeyValuePair<Type, MessageStatsEntry> p1, KeyValuePair<Type, MessageStatsEntry> p2)
                {
                    // The first pair's key is compared to the second's and then scaled by the
                    // order coefficient. Example: sizes 10 and 40 in descending order give -1 * -1
                    // = 1, so 40 is placed first.
                    IComparable<T> value = accessor(p1);
                    return SortTypeCoef * value.CompareTo(accessor(p2));
                };
        }

        /// <summary>
        /// Sorts by the type's ToString text, which includes its namespace.
        /// </summary>
        private string TypeName(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            return pair.Key.ToString();
        }

        private int SentCount(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            return pair.Value.SentCount;
        }

        private int ReceivedCount(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            return pair.Value.ReceivedCount;
        }

        /// <summary>
        /// Sum of both counters, which equals the number of recorded sizes for the type.
        /// </summary>
        private int SentAndReceivedCount(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            return SentCount(pair) + ReceivedCount(pair);
        }

        private int TotalBandwidth(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            return pair.Value.TotalSize;
        }

        private double AverageBandwidth(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            return pair.Value.AverageSize;
        }

        /// <summary>
        /// Reads the cached m_Stats rather than the list being sorted, and returns 0 before the
        /// first snapshot or for a type the snapshot lacks.
        /// </summary>
        private double StandardDeviation(KeyValuePair<Type, MessageStatsEntry> pair)
        {
            if (m_Stats.SizesStdDev == null || !m_Stats.SizesStdDev.ContainsKey(pair.Key))
                return 0;
            return m_Stats.SizesStdDev[pair.Key];
        }
        #endregion

        #region GETTERS / SETTERS
        /// <summary>
        /// Gates recording in AddMessageEntry and the overlay in Update and OnExternalGUI.
        /// </summary>
        public bool IsActive    { get { return m_IsActive; } }
        #endregion
    }
}
