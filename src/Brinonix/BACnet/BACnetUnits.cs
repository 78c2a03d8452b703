/*
 * Names a set of BACnet units, each member fixed to an explicit integer code, so the number rather
 * than the declaration order identifies a unit.
 */
namespace Brinonix.BACnet
{
    /// <summary>
    /// BACnet standard units
    /// </summary>
    public enum BACnetUnits
    {
        /// <summary>
        /// Codes are sparse and skip numbers, so casting an integer not listed here gives an
        /// unnamed enum value rather than an error; default(BACnetUnits) is 0, which also has no
        /// name.
        /// </summary>
        Milliamps = 2,
        Amps = 3,
        Volts = 5,
        Kilovolts = 6,
        Megavolts = 7,
        VoltAmps = 8,
        KilovoltAmps = 9,
        MegavoltAmps = 10,
        VoltAmpsReactive = 11,
        KilovoltAmpsReactive = 12,
        MegavotlAmpsReactive = 13,
        DegreesPhase = 14,
        PowerFactor = 15,
        Joules = 16,
        Kilojoules = 17,
        WattHours = 18,
        KilowattHours = 19,
        /// <summary>
        /// Sits with the other watt-hour units although its code is 146, so declaration order does
        /// not follow numeric order.
        /// </summary>
        MegawattHours = 146,
        Hertz = 27,
        PercentRelativeHumidity = 29,
        Watts = 47,
        Kilowatts = 48,
        Megawatts = 49,
        Kilopascals = 54,
        PoundsPerSquareInch = 56,
        InchesOfWater = 58,
        DegreesCelsius = 62,
        DegreesFahrenheit = 64,
        Days = 70,
        Hours = 71,
        Minutes = 72,
        Seconds = 73,
        NoUnits = 95,
        PartsPerMillion = 96,
        Percent = 98,
        Radians = 103,
        Millivolts = 124,
        Megajoules = 126,
        Kilohertz = 129,
        Milliwatts = 132,
        HundredthsOfASecond = 158,
        Milliseconds = 159,
        WattHoursReactive = 203,
        KilowattHoursReactive = 204,
        MegawattHoursReactive = 205,
        /// <summary>
        /// Codes from 239 to 244 run consecutively through this group.
        /// </summary>
        VoltAmpereHours = 239,
        KilovoltAmpereHours = 240,
        MegavoltAmpereHours = 241,
        VoltAmpereHoursReactive = 242,
        KilovoltAmpereHoursReactive = 243,
        MegavoltAmpereHoursReactive = 244
    }
}
