using System;

namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// A interface for accessing the current network settings of a sonar.
    /// </summary>
    public interface INetworkSettings : IDisposable
    {
        /// <summary>
        /// Gets or sets the network configuration mode of the sonar.
        /// </summary>
        AddressMode AddressMode { get; set; }

        /// <summary>
        /// Gets or sets the flag that controls the sonar's DHCP server. If the sonar is using manual addressing mode this parameter will be ignored.
        /// </summary>
        bool DHCPServerEnabled {
            // Has effect only when AddressMode is not manual; in manual addressing this flag is
            // ignored.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the gateway.
        /// </summary>
        /// <value>The gateway.</value>
        string Gateway {
            // The gateway is held as a string and is not parsed or checked here.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the IPv4 address of the sonar. This value will be ignored in automatic addressing mode.
        /// </summary>
        string IPv4Address { get; set; }

        /// <summary>
        /// Gets or sets the IPv4 multicast address.
        /// </summary>
        /// <value>A string representation of the IPv4 address.</value>
        string IPv4MulticastAddress { get; set; }

        /// <summary>
        /// Gets or sets the subnet mask. This value will be ignored in automatic addressing mode.
        /// </summary>
        string SubnetMask { get; set; }
    }
}
