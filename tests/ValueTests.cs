/*
 * Checks the BACnet value encoder and decoder byte by byte: every value type round-trips, lengths,
 * signed integers and bit strings take the expected forms, date and time wildcards survive, and
 * malformed input is rejected with a message. Encode writes one value, with a context tag number
 * when one is given, and Decode reads one back and asserts the whole buffer was consumed.
 */
using System;
using System.IO;
using Brinonix.BACnet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ValueTests
{
    private static byte[] Encode(BACnetValue Value, int? ContextTag = null)
    {
        MemoryStream Stream = new MemoryStream();
        Value.Encode(Stream, ContextTag);
        return Stream.ToArray();
    }

    private static BACnetValue Decode(byte[] Bytes)
    {
        MemoryStream Stream = new MemoryStream(Bytes);
        BACnetValue Result = BACnetValue.Decode(Stream);
        // Catches decoders that read too few or too many bytes for the length they were given.
        Assert.Equal(Stream.Length, Stream.Position);
        return Result;
    }

    [Fact]
    public void EachTypeRoundTrips()
    {
        BACnetValue[] Values =
        {
            new BACnetBoolean(true), new BACnetBoolean(false), new BACnetUnsigned(70000),
            new BACnetInteger(-70000), new BACnetFloat(230.5f), new BACnetOctetString(new byte[] { 1, 2, 0xFF }),
            new BACnetCharString("Zähler 1"), new BACnetEnumerated(3),
            new BACnetObjectID(BACnetObjectType.Accumulator, 210)
        };
        foreach (BACnetValue Value in Values)
        {
            BACnetValue Result = Decode(Encode(Value));
            Assert.Equal(Value.GetType(), Result.GetType());
            Assert.Equal(Value.ToString(), Result.ToString());
        }
        Assert.IsType<BACnetNull>(Decode(Encode(new BACnetNull())));
        Assert.IsType<BACnetEnumerated>(Decode(Encode(BACnetDevice.Reliability.NoSensor)));
        Assert.Equal(new[] { true, false, true }, (bool[])Decode(Encode(new BACnetBitString(new[] { true, false, true }))));
        BACnetDate Date = (BACnetDate)Decode(Encode(new BACnetDate(2026, 12, 13)));
        Assert.Equal(new DateTime(2026, 12, 13), Date.Value);
        Assert.Equal(DayOfWeek.Sunday, Date.DayOfWeek);
        // 0xA4 is application tag 10 with length 4; the year is stored as 2026 - 1900 = 126, then
        // month, day and day of week 7 for Sunday.
        Assert.Equal(new byte[] { 0xA4, 126, 12, 13, 7 }, Encode(new BACnetDate(2026, 12, 13)));
        BACnetTime Time = (BACnetTime)Decode(Encode(new BACnetTime(23, 59, 58, 99)));
        // The fourth field is hundredths, so 99 prints as .990.
        Assert.Equal("23:59:58.990", Time.ToString());
    }

    [Fact]
    public void LengthsUseTheShortestForm()
    {
        // Up to four bytes the length fits in the tag byte (0x64 = tag 6, length 4); five or more
        // set length 5 and add a length byte.
        Assert.Equal(new byte[] { 0x64, 1, 2, 3, 4 }, Encode(new BACnetOctetString(new byte[] { 1, 2, 3, 4 })));
        byte[] Five = Encode(new BACnetOctetString(new byte[5]));
        Assert.Equal(new byte[] { 0x65, 5 }, new[] { Five[0], Five[1] });
        byte[] Long = Encode(new BACnetOctetString(new byte[300]));
        // 300 does not fit one byte, so 0xFE is followed by a two-byte big-endian length, 0x012C;
        // 4 header bytes plus 300 make 304.
        Assert.Equal(new byte[] { 0x65, 0xFE, 0x01, 0x2C }, new[] { Long[0], Long[1], Long[2], Long[3] });
        Assert.Equal(304, Long.Length);
        Assert.Equal(300, ((byte[])Decode(Long)).Length);
        // A context tag sets bit 0x08 and puts the tag number in the high nibble, so 0x29 is
        // context tag 2 with length 1; a context-tagged boolean then needs its own value octet.
        Assert.Equal(new byte[] { 0x29, 0x05 }, Encode(new BACnetUnsigned(5), 2));
        Assert.Equal(new byte[] { 0x19, 0x01 }, Encode(new BACnetBoolean(true), 1));
    }

    [Fact]
    public void IntegersKeepTheirSignAtOctetEdges()
    {
        Assert.Equal(new byte[] { 0x31, 0x7F }, Encode(new BACnetInteger(127)));
        // 128 takes two octets, since 0x80 alone would read back as -128; likewise -129 needs 0xFF
        // 0x7F.
        Assert.Equal(new byte[] { 0x32, 0x00, 0x80 }, Encode(new BACnetInteger(128)));
        Assert.Equal(new byte[] { 0x31, 0x80 }, Encode(new BACnetInteger(-128)));
        Assert.Equal(new byte[] { 0x32, 0xFF, 0x7F }, Encode(new BACnetInteger(-129)));
        foreach (int Value in new[] { 127, 128, -128, -129, 32768, -8388609, int.MinValue })
            Assert.Equal(Value, (int)Decode(Encode(new BACnetInteger(Value))));
        // Unsigned values carry no sign, so 256 is just 0x01 0x00 with no leading zero.
        Assert.Equal(new byte[] { 0x22, 0x01, 0x00 }, Encode(new BACnetUnsigned(256)));
    }

    [Fact]
    public void BitStringsPadTheLastOctet()
    {
        bool[] Bits = { true, false, true, false, false, false, false, true, true, true };
        // Ten bits take two octets with 6 unused bits, so the length is 3 counting the unused-bit
        // octet; bits fill from the high end, 10100001 = 0xA1 and 11000000 = 0xC0.
        Assert.Equal(new byte[] { 0x83, 6, 0xA1, 0xC0 }, Encode(new BACnetBitString(Bits)));
        Assert.Equal(Bits, (bool[])Decode(Encode(new BACnetBitString(Bits))));
        // A length of 1 holding zero unused bits decodes as an empty bit string.
        Assert.Empty((bool[])Decode(new byte[] { 0x81, 0 }));
    }

    [Fact]
    public void DateAndTimeWildcards()
    {
        // 0xFF marks a field as unspecified; ToString shows question marks, Value throws, and
        // encoding writes the 0xFF fields back unchanged.
        BACnetDate Date = (BACnetDate)Decode(new byte[] { 0xA4, 0xFF, 0xFF, 0x05, 0xFF });
        Assert.Equal("????-???-05 (???)", Date.ToString());
        Assert.Contains("Wildcard year", Assert.ThrowsAny<Exception>(() => Date.Value).Message);
        Assert.Equal(new byte[] { 0xA4, 0xFF, 0xFF, 0x05, 0xFF }, Encode(Date));
        BACnetTime Time = (BACnetTime)Decode(new byte[] { 0xB4, 12, 0xFF, 0, 0 });
        Assert.Equal("12:??:00.000", Time.ToString());
        Assert.Contains("Wildcard minute", Assert.ThrowsAny<Exception>(() => Time.Value).Message);
    }

    [Fact]
    public void DecodersRejectBadData()
    {
        // An unsigned of zero octets and one of five octets are both refused.
        Assert.Contains("Invalid unsigned encoding: 0", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x20 })).Message);
        Assert.Contains("Invalid unsigned encoding: 5", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x25, 5, 1, 2, 3, 4, 5 })).Message);
        // A float is read from four octets; two are refused.
        Assert.Contains("Invalid float encoding", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x42, 0, 0 })).Message);
        Assert.Contains("Missing character set", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x70 })).Message);
        Assert.Contains("Unsupported character set: 4", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x72, 4, 0x41 })).Message);
        // Length 3 with only one octet left is refused rather than read short.
        Assert.Contains("Invalid octet string length", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x63, 1 })).Message);
        // Three unused bits are refused when there are no octets to hold them.
        Assert.Contains("Invalid bit string remainder", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x81, 3 })).Message);
        // Length value 6 in the tag byte is not accepted as a length.
        Assert.Contains("Invalid tag length", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x26 })).Message);
        // Context tag 0 carries no type, so Decode cannot tell what to build.
        Assert.Contains("Unknown decode type", Assert.ThrowsAny<Exception>(() => Decode(new byte[] { 0x09, 1 })).Message);
    }
}
