/*
 * Carries pan and tilt angles, a device state and a timestamp in seconds for pan/tilt events.
 */
using System;

namespace GalveTia.FENBETO
{
    public class PanTiltEventArgs : EventArgs
    {
        public float PanAngle { get; private set; }
        public float TiltAngle { get; private set; }
        public double Timestamp { get; private set; }        
        public PanTiltState State { get; private set; }

        public PanTiltEventArgs(float pan, float tilt, PanTiltState state, double timestamp = -1)
        {
            PanAngle = pan;
            TiltAngle = tilt;
            State = state;
            // A timestamp of -1 means "now", given as fractional seconds since the Unix epoch in
            // UTC.
            if (timestamp == -1)
            {
                var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var span = DateTime.UtcNow - dt;
                Timestamp = span.TotalSeconds;        
            }
            else
                Timestamp = timestamp;
        }
    }    
}
