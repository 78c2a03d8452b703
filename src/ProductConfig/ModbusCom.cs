/*
 * Reads and writes a meter's settings over Modbus through a ModBus wrapper bound to one serial
 * port and slave address. ReadAllDeviceInfo decodes the slave address and location from holding
 * registers into a cached item list. It then parses the server-id text into model, serial number
 * and firmware revision and returns them all as a dictionary, or null after any failure. The
 * Address and Location getters read that list, so ReadAllDeviceInfo must run first. Write methods
 * report failure as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinonix;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace ProductConfig
{
    class ModbusCom : Com
    {
        /// <summary>
        /// These are holding-register numbers.
        /// </summary>
        enum ModBusRegAddress
        {
            /// <summary>
            /// Protocol, Parity, DataBits and StopBits share their numbers with the instance
            /// numbers of the same-named MultiStateValues fields.
            /// </summary>
            AutoProtocol = 112,
            AutoBaudRate = 114,
            AutoParity = 116,
            AutoDataBits = 117,
            AutoStopBits = 118,
            Protocol = 122,
            SlaveAddress = 123,
            BaudRate = 124,
            Parity = 126,
            DataBits = 127,
            StopBits = 128,
            Location = 276,
        };

        class ModBusInfo
        {
            public ModBusRegAddress Address;
            public int Count;
            public object Value;
            public Type ValueType;

            /// <summary>
            /// Value starts as a boxed int 0, so a getter formats "0" for any item that has not
            /// been decoded yet.
            /// </summary>
            public ModBusInfo() {
                Value = 0;
            }

            public override string ToString() {
                return String.Format("{0}: {1}", Address, Value);
            }
        }

        private ModBus _mb;
        private object _readLock;
        /// <summary>
        /// Created on the first ReadAllDeviceInfo call and reused afterwards, so decoded values
        /// survive a later failed call.
        /// </summary>
        private List<ModBusInfo> _itemList;

        private string _fwVersion;
        private string _model;
        private string _serialNumber;

        public ModbusCom(SerialPort sp, byte slaveAddress) {
            _mb = new ModBus(sp, slaveAddress);
            _readLock = new object();
        }

        public void CreateTraffic() {
            _mb.CreateTraffic();
        }

        public override Dictionary<string, string> ReadAllDeviceInfo() {

            // Stays null until every step succeeds, so each early return gives back null after
            // CreateTraffic.
            Dictionary<string, string> ret = null;
            _itemList = _itemList ??
                new List<ModBusInfo> {
                new ModBusInfo{ Address = ModBusRegAddress.SlaveAddress, Count = 1, ValueType = typeof(ushort) },
                new ModBusInfo{ Address = ModBusRegAddress.Location, Count = 16, ValueType = typeof(string) },
            };

            foreach (ModBusInfo i in _itemList) {
                ushort[] data;
                try {
                    data = _mb.ReadHoldingRegisters((int)i.Address, i.Count);
                } catch (Exception) {
                    CreateTraffic();
                    return ret;
                }

                if (i.ValueType == typeof(ushort)) {
                    i.Value = data[0];
                }
                else if (i.ValueType == typeof(uint)) {
                    // High word comes first, so registers {1, 2} give 65536 + 2 = 65538. The
                    // arithmetic runs in int, so the value is boxed as an int.
                    i.Value = (65536 * data[0]) + data[1];
                }
                else if (i.ValueType == typeof(string)) {
                    // Each register holds two characters, high byte first, and NUL bytes are
                    // dropped wherever they occur. For example, 0x4C6F, 0x6262, 0x7900 give
                    // "Lobby".
                    String s = "";
                    for (int j = 0; j < i.Count; j++) {
                        char c = (char)((data[j] & 0xFF00) >> 8);
                        if (c != '\0') {
                            s += c;
                        }
                        c = (char)(data[j] & 0xFF);
                        if (c != '\0') {
                            s += c;
                        }
                    }
                    i.Value = s;
                }
                else {
                    CreateTraffic();
                    return ret;
                }
            }

            string rt2000sn = "";
            try {
                // Substring(4) throws when the id is shorter than four characters, and the catch
                // turns that into a null result.
                rt2000sn = _mb.ReadServerId().Substring(4);
            } catch (Exception) {
                CreateTraffic();
                return ret;
            }
            // The location text read earlier is removed so the regex sees only the vendor, model,
            // serial number and revision. An empty location has nothing to remove.
            rt2000sn = (Location.Length > 0 ? rt2000sn.Replace(Location, "") : rt2000sn).Trim();
            // With the location removed, "Brinonix Sensors ModelA SN001 1.0" gives model "ModelA",
            // sn "SN001" and rev "1.0". Text that does not match leaves all three groups as empty
            // strings.
            Regex re = new Regex("(?<vendor>(Brinonix Sensors|Northwind Automation)) (?<model>\\S+) (?<sn>\\S+) (?<rev>.*$)");
            Match m = re.Match(rt2000sn);
            _model = m.Groups["model"].Value;
            _serialNumber = m.Groups["sn"].Value;
            _fwVersion = m.Groups["rev"].Value;

            ret = new Dictionary<string, string>() {
                { "Address", Address },
                { "Firmware", _fwVersion },
                { "SerialNumber", _serialNumber },
                { "ObjectName", null },
                { "Instance", null },
                { "Model", _model },
                { "Location", Location },
            };
            
            return ret;
        }

        private bool WriteValue(ModBusRegAddress regAddress, ushort value) {
            try {
                _mb.WriteRegister((int)regAddress, value);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The (ushort) cast keeps only the low 16 bits, so 65537 writes 1.
        /// </summary>
        public bool WriteAddress(int address) {
            try {
                _mb.WriteRegister((int)ModBusRegAddress.SlaveAddress, (ushort)address);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills registers 276 to 291 with the text padded with NULs to 32 characters, two
        /// characters per register with the high byte first. For example, "AB" becomes 0x4142
        /// followed by fifteen zero registers. The 31-character limit keeps at least one NUL.
        /// </summary>
        public bool WriteLocation(string location) {
            if (location.Length > 31) {
                throw new ArgumentException("String larger than 32 bytes");
            }

            List<char> p = location.ToList();
            while (p.Count < 32) {
                p.Add('\0');
            }

            for (int i = 0; i < p.Count; i += 2) {
                // Only the low byte of each character survives, because the shifted first
                // character is truncated to 16 bits and the second is cast to byte.
                UInt16 value = (UInt16)(p[i] << 8);
                if (i + 1 < p.Count) {
                    value |= (byte)p[i + 1];
                }

                try {
                    _mb.WriteRegister((int)ModBusRegAddress.Location + (i/2), value);
                } catch (Exception) {
                    return false;
                }
            }
            return true;
        }

        public override string ConnectionType {
            get {
                return "Modbus";
            }
        }

        /// <summary>
        /// _itemList is null until ReadAllDeviceInfo has run.
        /// </summary>
        public override string Address {
            get {
                object v;
                lock (_readLock) {
                    v = _itemList.FirstOrDefault(x => x.Address == ModBusRegAddress.SlaveAddress).Value;
                }
                return String.Format("{0}", v);
            }
        }

        public override string Location {
            get {
                object v;
                lock (_readLock) {
                    v = _itemList.FirstOrDefault(x => x.Address == ModBusRegAddress.Location).Value;
                }
                return String.Format("{0}", v);
            }
            protected set {
            }
        }

        public override string FWVersion {
            get {
                string v;
                lock (_readLock) {
                    v = _fwVersion;
                }
                return v;
            }
            protected set {
            }
        }

        public override string Model {
            get {
                string v;
                lock (_readLock) {
                    v = _model;
                }
                return v;
            }
            protected set {
            }
        }

        public override string ObjectInstance {
            get {
                return "";
            }
            protected set {
            }
        }

        public override string ObjectName {
            get {
                return "";
            }
            protected set {
            }
        }

        public override string SerialNumber {
            get {
                string v;
                lock (_readLock) {
                    v = _serialNumber;
                }
                return v;
            }
            protected set {
            }
        }
    }
}
