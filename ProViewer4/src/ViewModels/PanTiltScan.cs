namespace ProViewer4.ViewModels
{
    /// <summary>
    /// A pan scan: back and forth between two pan angles (degrees) at a speed (degrees per second).
    /// </summary>
    public class PanTiltScan
    {
        public PanTiltScan()
        {
            PanStartPosition = -30;
            PanStopPosition = 30;
            Speed = 5;
        }

        public double PanStartPosition { get; set; }
        public double PanStopPosition { get; set; }
        public double Speed { get; set; }
        public bool MovingToStartPosition { get; set; }
    }
}
