/*
 * Implements IPing with fixed values: it wraps one head and takes its head ID from it, reports a
 * zero field of view, ranges 0 to 100, ping number -1 and a time zone offset of 0, and always
 * claims nav data, which it reads from NavDataModel.NavData. Setters and the nav and orientation
 * methods discard their input. Only TimeStamp changes, as it is computed from the clock on each
 * read. Three static instances are built on HeadModel.Head0 to Head2 and gathered in Ping.
 */
using System;

using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Mock
{
    public sealed class PingModel : IPing
    {
        private IHead _Head;

        public PingModel(IHead head)
        {
            _Head = head;
        }

        /// <summary>
        /// The clone shares the same head object.
        /// </summary>
        public IPing Clone()
        {
            return new PingModel(_Head);
        }
        public IHead Head { get { return _Head; } }

        public void GetFOV(out float minAngleInDegrees, out float maxAngleInDegrees)
        {
            minAngleInDegrees = 0;
            maxAngleInDegrees = 0;
        }

        public bool HasNavData { get { return true; } }

        public int HeadID { get { return _Head.HeadID; } }

        public INavData NavDataCopy { get { return NavDataModel.NavData; } }

        public int PingNumber { get { return -1; } }

        /// <summary>
        /// Static fields initialize in textual order, so these must stay above Ping or its array
        /// would hold nulls.
        /// </summary>
        public static PingModel Ping0 = new PingModel(HeadModel.Head0);
        public static PingModel Ping1 = new PingModel(HeadModel.Head1);
        public static PingModel Ping2 = new PingModel(HeadModel.Head2);

        public static PingModel[] Ping = { Ping0, Ping1, Ping2 };

        public float StartRange
        {
            get { return 0; }
            set { }
        }
        public float StopRange
        {
            get { return 100; }
            set { }
        }

        public double TimeStamp
        {
            get
            {
                DateTime UTC = DateTime.UtcNow;
                DateTime sourceTime = DateTime.Parse("01-01-1970 0:00");

                // Ticks are 100 ns units, so the difference is divided by 10,000,000: a 10,000,000
                // tick gap gives 1.0 second.
                double tsec = UTC.Ticks - sourceTime.Ticks;
                // Seconds since 1970 UTC, matching a TimeZoneOffset of 0.
                tsec = tsec / 10000000; // in seconds

                return tsec;
            }
            set
            {
            }
        }

        public int TimeZoneOffset
        {
            get { return 0; }
            set { }
        }

        public void SetNavData(INavData data)
        {

        }

        public void SetPositionerOrientation(IOrientation orient)
        {

        }

        public void GetPositionerRotations(out double x, out double y, out double z)
        {
            x = y = z = 0;
        }

        public void Dispose()
        {
            
        }
    }
}
