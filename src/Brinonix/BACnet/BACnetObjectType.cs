/*
 * Names the object types by the numbers they carry on the wire, so casting a type to int gives the
 * number that is sent.
 */
namespace Brinonix.BACnet
{
    /// <summary>
    /// Object types, numbered as the BACnet standard numbers them on the wire.
    /// </summary>
    public enum BACnetObjectType
    {
        AnalogInput = 0,
        AnalogOutput = 1,
        AnalogValue = 2,
        BinaryInput = 3,
        BinaryOutput = 4,
        BinaryValue = 5,
        Calendar = 6,
        Command = 7,
        Device = 8,
        /// <summary>
        /// The numbers are not contiguous, so a cast from an arbitrary decoded number can give a
        /// value with no name here; Enum.IsDefined tells the two apart.
        /// </summary>
        File = 10,
        Group = 11,
        MultiStateInput = 13,
        MultiStateOutput = 14,
        Program = 16,
        Schedule = 17,
        Averaging = 18,
        MultiStateValue = 19,
        TrendLog = 20,
        Accumulator = 23,
        PulseConverter = 24,
        TrendLogMultiple = 27,
        StructuredView = 29,
        BitStringValue = 39,
        CharStringValue = 40,
        NetworkPort = 56
    }
}
