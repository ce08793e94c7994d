/*
 * Describes one discovered sonar unit: its address, model, optional firmware and name, and its
 * heads.
 */
using System;

namespace FENBETO
{
    public class SonarInfo
    {
        public string IpAddress { get; private set; }
        public string Name { get; private set; }
        public string SonarModelName { get; private set; }
        public string FirmwareVersion { get; private set; }
        public HeadInfo[] Heads { get; private set; }

        /// <summary>
        /// The firmware and name stay null when the caller leaves them out.
        /// </summary>
        public SonarInfo(string ipAddress, string modelName, HeadInfo[] heads, string fw = null, string name = null)
        {
            IpAddress = ipAddress;
            Heads = heads;
            SonarModelName = modelName;
            FirmwareVersion = fw;
            Name = name;
        }

        public SonarInfo(SonarInfo other)
        {
            this.FirmwareVersion = other.FirmwareVersion;
            this.IpAddress = other.IpAddress;
            // A fresh array means the copy and the original don't share one array, though they
            // share the HeadInfo items. A null other.Heads throws here.
            this.Heads = new HeadInfo[other.Heads.Length];
            other.Heads.CopyTo(this.Heads, 0);
            this.Name = other.Name;
            this.SonarModelName = other.SonarModelName;
        }
    }
}
