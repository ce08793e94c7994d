using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// An event mark stored in a sonar file.
    /// </summary>
    public interface IEventMark : IDisposable
    {
    }
}
