using System.Collections.Generic;

namespace ProductConfig
{
    /// <summary>
    /// A connection to one meter: what the program reads of it, whatever the protocol.
    /// </summary>
    abstract class Com
    {
        public abstract Dictionary<string, string> ReadAllDeviceInfo();

        public abstract string ConnectionType { get; }
        public abstract string Address { get; }
        public abstract string Location { get; protected set; }
        public abstract string FWVersion { get; protected set; }
        public abstract string Model { get; protected set; }
        public abstract string ObjectInstance { get; protected set; }
        public abstract string ObjectName { get; protected set; }
        public abstract string SerialNumber { get; protected set; }
    }
}
