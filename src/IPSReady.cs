/*
 * Tracks, in static state, how many named IPS entries have reported against an expected total, and
 * runs a repeating timer that calls IPSOPCServer.OPCServer.ready() after a set number of ticks.
 * Init sets the expected count and empties the collection. SetTimerInfo changes the interval and
 * tick limit, which take effect on the next StartTimer or AutoResetTimer.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace IPSOPC
{
    /// <summary>
    /// Progress record for one name: iCount climbs toward iTotal, while iState and iConnected are
    /// only zeroed here.
    /// </summary>
    public class IPSInfo
    {
        public int iState;
        public int iConnected;
        public int iCount;
        public int iTotal;

        public IPSInfo()
        {
            iState = 0;
            iConnected = 0;
            iCount = 0;
            iTotal = 0;
        }
    }
    public class IPSReady
    {
        private static Dictionary<string, IPSInfo> dIPSCollection;
        private static int iTotalIPSPresent;
        private static int iTimerCount;
        private static int iMaxTimerCount;
        private static int iTimerValue;
        private static System.Timers.Timer aTimer;

        static IPSReady()
        {
            dIPSCollection = new Dictionary<string, IPSInfo>();
            dIPSCollection.Clear();
            iTotalIPSPresent = 0;
            // Defaults of 5000 ms per tick and a limit of 5 apply until SetTimerInfo replaces
            // them.
            iTimerValue = 5000;
            iMaxTimerCount = 5;
            aTimer = new System.Timers.Timer(iTimerValue);
            aTimer.Elapsed += OnTimedEvent;
            iTimerCount = 0;
        }

        public static void Init(int TotalIPS)
        {
            dIPSCollection.Clear();
            iTotalIPSPresent = TotalIPS;
            iTimerCount = 0;
        }

        public static void StartTimer()
        {
            // Disabling before changing Interval and enabling again restarts the countdown, so a
            // pending tick is pushed back by a full interval.
            aTimer.Enabled = false;
            aTimer.Interval = iTimerValue;
            aTimer.Enabled = true;
            iTimerCount = 0;
        }

        public static void SetTimerInfo(string timerval, string timercount)
        {
            // If timercount parses but timerval does not, the new limit is kept and the old
            // interval stays. A FormatException or OverflowException is swallowed.
            try
            {
                iMaxTimerCount = Convert.ToInt32(timercount);
                iTimerValue = Convert.ToInt32(timerval);
            }
            catch (Exception)
            {

            }
            iTimerCount = 0;
        }

        public static void AutoResetTimer()
        {
            aTimer.Enabled = false;
            aTimer.Interval = iTimerValue;
            aTimer.Enabled = true;
            iTimerCount = 0;
        }

        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Ready fires only once the count exceeds the limit: with limit 5, the first six ticks
            // raise the count from 0 to 6 and the seventh calls ready, about 35 s at 5000 ms.
            if (iTimerCount > iMaxTimerCount)
            {
                iTimerCount = 0;
                IPSOPCServer.OPCServer.ready();
                // The timer auto-resets, so it is disabled here to stop further ticks until
                // StartTimer or AutoResetTimer enables it again.
                aTimer.Enabled = false;
            }
            else
            {
                iTimerCount++;
            }
        }

        void UpdateIPSData(string strIPSName, int iTotal)
        {
            if (dIPSCollection.ContainsKey(strIPSName))
            {
                IPSInfo iTempValue = dIPSCollection[strIPSName];
                if (iTempValue.iCount < iTempValue.iTotal)
                {
                    iTempValue.iCount++;
                }
            }
            else
            {
                // A first report only registers the name with count 0. The count rises on later
                // reports and stops at iTotal.
                IPSInfo iTempValue = new IPSInfo();
                iTempValue.iTotal = iTotal;
                dIPSCollection.Add(strIPSName, iTempValue);
            }
        }

        void IncrementIPSData(string strIPSName)
        {
            if (dIPSCollection.ContainsKey(strIPSName))
            {
                IPSInfo iTempValue = dIPSCollection[strIPSName];
                if (iTempValue.iCount < iTempValue.iTotal)
                {
                    iTempValue.iCount++;
                }
            }
            else
            {
                // The entry is registered with iTotal 0, so later calls cannot raise its count,
                // and IsIamReady treats it as already complete.
                IPSInfo iTempValue = new IPSInfo();
                dIPSCollection.Add(strIPSName, iTempValue);
            }
        }

        bool IsAllIPSPresent()
        {
            if (dIPSCollection.Count == iTotalIPSPresent)
                return true;
            else
                return false;
        }

        bool IsIamReady()
        {
            // Every expected name must be registered and each must have reached its total. With
            // Init(0) and an empty collection this returns true.
            if (dIPSCollection.Count != iTotalIPSPresent)
                return false;

            foreach (IPSInfo iTempValue in dIPSCollection.Values)
            {
                if (iTempValue.iCount != iTempValue.iTotal)
                    return false;
            }

            return true;
        }
    }
}
