/*
 * Defines three event argument types: whether a stop happens while switching heads, the ping being
 * delivered, and a pair of sync times with the locally measured elapsed time.
 */
using System;

namespace GalveTia.Sonar.Interfaces
{
    public class StopEventArgs : EventArgs 
    {
        public StopEventArgs (bool switchingHeads)
        {
            IsSwitchingHeads = switchingHeads;
        }

        public bool IsSwitchingHeads
        {
            get;
            // Private setter, so the flag is fixed once the constructor has run.
            private set;
        }
    }

    public class PingEventArgs : EventArgs
    {
        public PingEventArgs(IPing ping)
        {
            Ping = ping;
        }

        public IPing Ping
        {
            get;
            // Internal setter: code in this assembly can swap the ping on an existing instance,
            // while outside callers only read it.
            internal set;
        }
    }

    public class PingSyncEventArgs : EventArgs
    {
        public PingSyncEventArgs(double previousTime, double currentTime, TimeSpan localElapsedTime)
        {
            PreviousTime = previousTime;
            CurrentTime = currentTime;
            LocalElapsedTime = localElapsedTime;
        }

        public double PreviousTime
        {
            get;
            internal set;
        }

        public double CurrentTime
        {
            get;
            internal set;
        }

        public TimeSpan LocalElapsedTime
        {
            get;
            internal set;
        }
    }
}
