/*
 * Event argument classes that carry sonar processing results to handlers: range data with nav
 * data, a full set of images and range data for a ping, a single image, and a sonar with its color
 * mapper. The internal constructors read their values from SonarModel's thread property objects,
 * so code outside this assembly can build only the public forms. Handlers can read every property,
 * but outside the assembly they can set only AllSonarDataCalculatedEventArgs.ExtraData.
 */
using System;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Model
{
    public class RangeEventArgs : EventArgs
    {
        /// <summary>
        /// Takes all three values from r when constructed, so later reassignments on r are not seen
        /// here.
        /// </summary>
        internal RangeEventArgs(SonarModel.RangeThreadProperties r)
        {
            NavData = r.NavData;
            RangeData = r.RangeData;
            ExtraData = r.ExtraData;
        }
        /// <summary>
        /// Used when only range data exists, so nav and extra data are left null.
        /// </summary>
        public RangeEventArgs(IRangeData r)
        {
            RangeData = r;
            NavData = null;
            ExtraData = null;
        }
        public RangeEventArgs()
        {
            RangeData = null;
            NavData = null;
            ExtraData = null;
        }

        public IRangeData RangeData { get; internal set; }
        public INavData NavData { get; internal set; }
        public Object ExtraData { get; internal set; }
    }

    public class AllSonarDataCalculatedEventArgs : EventArgs
    {

        /// <summary>
        /// RTheta comes before Xy, so swapped arguments would swap the two images. Extra data is
        /// passed in on its own, not read from Range.
        /// </summary>
        internal AllSonarDataCalculatedEventArgs(SonarModel.ImageThreadProperties RTheta, SonarModel.ImageThreadProperties Xy, SonarModel.RangeThreadProperties Range, IPing ping, object extraData)
        {
            ImageXy = Xy.Image;
            ImageRTheta = RTheta.Image;
            NavData = Range.NavData;
            RangeData = Range.RangeData;
            Ping = ping;
            ExtraData = extraData;
        }

        public INavData NavData { get; internal set; }
        public IRangeData RangeData { get; internal set; }
        public IImage ImageXy { get; internal set; }
        public IImage ImageRTheta { get; internal set; }
        public IPing Ping { get; internal set; }

        /// <summary>
        /// Unlike the other properties, the setter is public, so any handler can replace this
        /// value.
        /// </summary>
        public Object ExtraData { get; set; }
    }

    public class ImageEventArgs : EventArgs
    {
        /// <summary>
        /// The caller supplies external, while ExtraData and UseForDisplay come from the image
        /// properties.
        /// </summary>
        internal ImageEventArgs(SonarModel.ImageThreadProperties i, IPing p, bool external)
        {
            Image = i.Image;
            Ping = p;
            ExtraData = i.ExtraData;
            External = external;
            UseForDisplay = i.UseForDisplay;
        }

        public IImage Image { get; internal set; }
        public bool UseForDisplay { get; internal set; }
        public bool External { get; internal set; }
        public IPing Ping { get; internal set; }

        public Object ExtraData { get; internal set; }
    }

    public class SonarEventArgs : EventArgs
    {

        public SonarEventArgs(ISonar s, IColorMapper c)
        {
            this.Sonar = s;
            ColorMapper = c;
        }

        /// <summary>
        /// The protected setters let subclasses change the sonar and mapper after construction.
        /// </summary>
        public ISonar Sonar { get; protected set; }

        public IColorMapper ColorMapper { get; protected set; }
    }
}
