/*
 * Checks the meter object tables: the sensor technology enums convert to display text and back,
 * and object identifiers from the analog input, accumulator and multi-state value tables encode
 * with their BACnet type, instance and hidden flag.
 */
using System.IO;
using Brinonix.BACnet;
using MeterObjects;
using Xunit;

public class MeterObjectsTests
{
    [Fact]
    public void SensorTechnologyTextMapsBothWays()
    {
        foreach (MultiStateValues.SensorTechValue Tech in new[] { MultiStateValues.SensorTechValue.Rogowski, MultiStateValues.SensorTechValue.CT })
            Assert.Equal(Tech, MultiStateValues.GetSensorTech(MultiStateValues.SensorTechString(Tech)));
        // The display text "Conflicted Technology" maps back to the Conficted member.
        Assert.Equal(MultiStateValues.SystemSensorTechValue.Conficted, MultiStateValues.GetSystemSensorTech("Conflicted Technology"));
        Assert.Equal("Current Transformer", MultiStateValues.SystemSensorTechString(MultiStateValues.SystemSensorTechValue.CT));
        // A value outside the enum is not rejected; its text carries the raw number instead.
        Assert.Equal("Unknown enum (9)", MultiStateValues.SensorTechString((MultiStateValues.SensorTechValue)9));
        // Text that matches no entry, here lowercase wording, gives Unknown rather than throwing;
        // null does the same for the system enum.
        Assert.Equal(MultiStateValues.SensorTechValue.Unknown, MultiStateValues.GetSensorTech("current transformer"));
        Assert.Equal(MultiStateValues.SystemSensorTechValue.Unknown, MultiStateValues.GetSystemSensorTech(null));
    }

    [Fact]
    public void PointsGoOnTheWireWithTypeInstanceAndHiddenFlag()
    {
        BACnetObjectID Hidden = new AnalogInputs().SystemVoltage.Continuous.ID;
        MemoryStream Stream = new MemoryStream();
        Hidden.Encode(Stream, 0);
        // Hidden types are offset by 768: (768 + 0) << 22 | 390.
        Assert.Equal(new byte[] { 0x0C, 0xC0, 0x00, 0x01, 0x86 }, Stream.ToArray());
        // 0xC4 is the application tag for an object identifier of length 4, so Decode returns a
        // BACnetObjectID and splits the hidden offset back out of the type.
        BACnetObjectID Decoded = (BACnetObjectID)BACnetValue.Decode(new MemoryStream(new byte[] { 0xC4, 0xC0, 0x00, 0x01, 0x86 }));
        Assert.Equal(BACnetObjectType.AnalogInput, Decoded.Type);
        Assert.True(Decoded.Hidden);
        Assert.Equal(390u, Decoded.Instance);

        BACnetObjectID Pulse = new Accumulators().PulseInput1.ID;
        // Accumulator is type 23, so the value packs the type above the 22 instance bits and adds
        // 210; no hidden offset is added.
        Assert.Equal((23u << 22) + 210, Pulse.Value);
        Assert.False(Pulse.Hidden);
        Assert.Equal("MSV2154", new MultiStateValues().Phase[1].CurrentSensorTechnology.ID.ToString());
    }
}
