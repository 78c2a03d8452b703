/*
 * Builds the meter's multi-state, binary and character-string values as readonly fields, each from
 * a fixed instance number and a boolean flag. Enums describe the states of the multi-state values.
 * Per-phase objects come from nested PhaseGroup classes, whose constructors add fixed offsets to a
 * base of 1000, 2000 or 3000, so the three Phase entries hold the same set of values in separate
 * instance ranges. Paired static methods turn sensor-technology enum members into text and text
 * back into members. Field initializers run for each new holder object, so every holder builds its
 * own value objects.
 */
using Brinonix.BACnet;
using System;

namespace MeterObjects
{
    public class MultiStateValues
    {
        public readonly MultiStateValue Rs485Protocol = new MultiStateValue(122, false);
        public readonly MultiStateValue Rs485Parity = new MultiStateValue(126, false);
        public readonly MultiStateValue Rs485DataBits = new MultiStateValue(127, true);
        public readonly MultiStateValue Rs485StopBits = new MultiStateValue(128, true);
        public readonly MultiStateValue TemperatureUnits = new MultiStateValue(133, false);
        public readonly MultiStateValue SystemCurrentSensorTechnology = new MultiStateValue(152, false);
        public readonly MultiStateValue AngleUnits = new MultiStateValue(153, false);
        public readonly MultiStateValue SystemPhaseSelection = new MultiStateValue(161, false);
        public readonly MultiStateValue PowerSpectrum = new MultiStateValue(162, false);
        public readonly MultiStateValue PowerUnits = new MultiStateValue(163, false);
        public readonly MultiStateValue ReactiveEnergyAlgorithm = new MultiStateValue(172, true);
        public readonly MultiStateValue EnergyUnits = new MultiStateValue(173, false);
        public readonly MultiStateValue DemandWindowSynchronization = new MultiStateValue(182, false);
        /// <summary>
        /// Phase[0], Phase[1] and Phase[2] use bases 1000, 2000 and 3000. For Phase[1] the
        /// constructor gives Status instance 2103, PowerPrintIdentity 2104 and
        /// CurrentSensorTechnology 2154.
        /// </summary>
        public readonly PhaseGroup[] Phase = { new PhaseGroup(1000), new PhaseGroup(2000), new PhaseGroup(3000) };

        public class PhaseGroup
        {
            public readonly MultiStateValue Status;
            public readonly MultiStateValue PowerPrintIdentity;
            public readonly MultiStateValue CurrentSensorTechnology;

            /// <summary>
            /// Every field is baseInstance plus a constant offset. All offsets stay below 1000, so
            /// groups whose bases are 1000 apart never share an instance number.
            /// </summary>
            public PhaseGroup(UInt32 baseInstance)
            {
                Status = new MultiStateValue(baseInstance + 103, false);
                PowerPrintIdentity = new MultiStateValue(baseInstance + 104, false);
                CurrentSensorTechnology = new MultiStateValue(baseInstance + 154, false);
            }
        }

        /// <summary>
        /// Like every enum in this class, numbering starts at 1, so default(ProtocolValue), which
        /// is 0, names no member and formats as "0".
        /// </summary>
        public enum ProtocolValue
        {
            Auto = 1,
            BACnet = 2,
            ModBusRtu = 3,
            ModBusAscii = 4,
            BACnetOrModbusRtu = 5,
            BACnetOrModBusAscii = 6,
            ModbusRtuOrAscii = 7,
        };

        public enum ParityValue
        {
            Auto = 1,
            None = 2,
            Odd = 3,
            Even = 4,
        };

        public enum DataBitsValue
        {
            Auto = 1,
            _7Bits = 2,
            _8Bits = 3
        }

        public enum StopBitsValue
        {
            Auto = 1,
            _1Bits = 2,
            _1_5Bits = 3,
            _2Bits = 4,
        };

        public enum SensorTechValue
        {
            Unknown = 1,
            Rogowski = 2,
            CT = 3
        }

        /// <summary>
        /// A value outside the enum, such as (SensorTechValue)7, falls to the default branch and
        /// yields "Unknown enum (7)".
        /// </summary>
        public static string SensorTechString(SensorTechValue tech) {
            switch (tech) {
            case SensorTechValue.Unknown: return "Unknown Technology";
            case SensorTechValue.Rogowski: return "Rogowski Coil";
            case SensorTechValue.CT: return "Current Transformer";
            default: return String.Format("Unknown enum ({0})", tech);
            }
        }

        /// <summary>
        /// Walks every member and returns the first one whose SensorTechString text equals the
        /// input under ==, which is case-sensitive and ordinal. Input that matches nothing returns
        /// Unknown, and so does "Unknown Technology" itself. That includes null, since
        /// SensorTechString never returns null.
        /// </summary>
        public static SensorTechValue GetSensorTech(string sensorTech) {
            foreach (SensorTechValue item in Enum.GetValues(typeof(SensorTechValue))) {
                if (sensorTech == MultiStateValues.SensorTechString(item)) {
                    return item;
                }
            }
            return SensorTechValue.Unknown;
        }

        /// <summary>
        /// Uses different numbers than SensorTechValue for the same technologies: Rogowski is 2
        /// there and 4 here. A direct cast between the two enums changes the meaning, so
        /// SensorTechValue.CT, which is 3, becomes Multiple. Going through the two string methods
        /// keeps the meaning, because both render Rogowski and CT with the same text.
        /// </summary>
        public enum SystemSensorTechValue
        {
            Unknown = 1,
            Conficted = 2,
            Multiple = 3,
            Rogowski = 4,
            CT = 5,
        }

        public static string SystemSensorTechString(SystemSensorTechValue tech) {
            switch (tech) {
            case SystemSensorTechValue.Rogowski: return "Rogowski Coil";
            case SystemSensorTechValue.CT: return "Current Transformer";
            case SystemSensorTechValue.Multiple: return "Multiple Technology";
            case SystemSensorTechValue.Conficted: return "Conflicted Technology";
            case SystemSensorTechValue.Unknown: return "Unknown Technology";
            default: return String.Format("Unknown enum ({0})", tech);
            }
        }

        /// <summary>
        /// Same lookup as GetSensorTech, run over SystemSensorTechValue; null or unmatched text
        /// returns Unknown.
        /// </summary>
        public static SystemSensorTechValue GetSystemSensorTech(string sensorTech) {
            foreach (SystemSensorTechValue item in Enum.GetValues(typeof(SystemSensorTechValue))) {
                if (sensorTech == MultiStateValues.SystemSensorTechString(item)) {
                    return item;
                }
            }
            return SystemSensorTechValue.Unknown;
        }

        public enum PowerUnitValue
        {
            Kilowatt = 1,
            Watt = 2,
            Megawatt = 3,
        }

        public enum PhaseSelectionValue
        {
            ThreePhase = 1,
            R_S = 2,
            S_T = 3,
            T_R = 4,
        }

        public enum TemperatureUnitValue
        {
            Fahrenheit = 1,
            Celsius = 2,
        }

        public enum EnergyUnitValue
        {
            KilowattHour = 1,
            WattHour = 2,
            MegawattHour = 3,
        }

        public enum AngleUnitValue
        {
            Degrees = 1,
            Radians = 2,
        }

        public enum SpectrumValue
        {
            Wideband = 1,
            Fundamental = 2,
        }

        public enum PowerPrintIdentityValue
        {
            NoIdentity = 1,
            IdentitySaved = 2,
            IdentityError = 3,
        }

        public enum DemandWindowSyncValue
        {
            NoSynchronization = 1,
            SetupButton = 2,
            BinaryInput1_Falling = 3,
            BinaryInput1_Rising = 4,
            BinaryInput2_Falling = 5,
            BinaryInput2_Rising = 6,
            EveryHour = 7,
            EveryDay = 8,
        }
    }

    /// <summary>
    /// Binary values follow the same layout as MultiStateValues: shared values at fixed instance
    /// numbers plus per-phase groups in Phase.
    /// </summary>
    public class BinaryValues
    {
        public readonly BinaryValue IdentifyMeter = new BinaryValue(111, false);
        public readonly BinaryValue AutoProtocol = new BinaryValue(112, false);
        public readonly BinaryValue AutoMacAddress = new BinaryValue(113, false);
        public readonly BinaryValue AutoBaudRate = new BinaryValue(114, false);
        public readonly BinaryValue InvertedRs485 = new BinaryValue(115, true);
        public readonly BinaryValue AutoParity = new BinaryValue(116, false);
        public readonly BinaryValue AutoDataBits;
        public readonly BinaryValue AutoStopBits;
        public readonly BinaryValue AutoRoundingOverride = new BinaryValue(147, true);
        public readonly BinaryValue AutoSmoothingOverride = new BinaryValue(148, true);
        public readonly BinaryValue InstantaneousDataActive = new BinaryValue(149, true);
        public readonly BinaryValue ModbusEnergyMode;
        public readonly BinaryValue AutoResetStatics = new BinaryValue(195, false);
        public readonly BinaryValue CleanUpRs485AutoConfiguration = new BinaryValue(196, true);
        public readonly BinaryValue PowerPrintAlarm = new BinaryValue(240, false);
        public readonly BinaryValue PowerPrint = new BinaryValue(241, false);
        /// <summary>
        /// Phase[2], with base 3000, gives SensorPresent 3102 and PowerMultiplierOverride 3161.
        /// </summary>
        public readonly PhaseGroup[] Phase = { new PhaseGroup(1000), new PhaseGroup(2000), new PhaseGroup(3000) };

        public class PhaseGroup
        {
            public readonly BinaryValue SensorPresent;
            public readonly BinaryValue AdcTestMode;
            public readonly BinaryValue AutoAdcReset;
            public readonly BinaryValue AutoCurrentGain;
            public readonly BinaryValue Balanced3PhaseSensor;
            public readonly BinaryValue PowerMultiplierOverride;

            public PhaseGroup(UInt32 baseInstance)
            {
                SensorPresent = new BinaryValue(baseInstance + 102, false);
                AdcTestMode = new BinaryValue(baseInstance + 111, true);
                AutoAdcReset = new BinaryValue(baseInstance + 112, true);
                AutoCurrentGain = new BinaryValue(baseInstance + 155, true);
                Balanced3PhaseSensor = new BinaryValue(baseInstance + 160, true);
                PowerMultiplierOverride = new BinaryValue(baseInstance + 161, false);
            }
        }
    }

    public class CharStringValues
    {
        public readonly CharStringValue SystemLocation;
        /// <summary>
        /// Phase[0] resolves to SerialNumber 1010, Model 1020 and AdcConfigurationBits 1114, and
        /// each later phase adds 1000.
        /// </summary>
        public readonly PhaseGroup[] Phase = { new PhaseGroup(1000), new PhaseGroup(2000), new PhaseGroup(3000) };

        public class PhaseGroup
        {
            public readonly CharStringValue SerialNumber;
            public readonly CharStringValue Model;
            public readonly CharStringValue AdcConfigurationBits;

            public PhaseGroup(UInt32 baseInstance)
            {
                SerialNumber = new CharStringValue(baseInstance + 10, false);
                Model = new CharStringValue(baseInstance + 20, false);
                AdcConfigurationBits = new CharStringValue(baseInstance + 114, true);
            }
        }
    }
}
