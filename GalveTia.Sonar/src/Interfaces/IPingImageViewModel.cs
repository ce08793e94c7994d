using System;

namespace GalveTia.Sonar.Interfaces
{
    // Used by bindings for ImageTemplates
    public interface IPingImageViewModel : IDisposable
    {
        /// <summary>
        /// Every value is a GalveTia.Unit.Unit carrying its own unit of measure, so bindings can
        /// convert without assuming meters or hertz.
        /// </summary>
        GalveTia.Unit.Unit CenterFreq { get; }
        GalveTia.Unit.Unit MaximumRange { get; }
        GalveTia.Unit.Unit MinimumRange { get; }
        IHead Head { get; }
        GalveTia.Unit.Unit StartRange { get; }
        GalveTia.Unit.Unit StopRange { get; }
    }
}
