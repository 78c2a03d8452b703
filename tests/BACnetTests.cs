/*
 * Exercises a BACnetDevice client against a MeterLink built for address 12, and against
 * CannedLink, which answers every confirmed request with a fixed body. The tests read and write
 * single and multiple properties, array items, a file and a group, send discovery and time
 * broadcasts, and check that error, reject, abort and mismatched replies come back as exceptions
 * with readable messages. The point objects in the fields supply the object IDs and property
 * references, and all values come back through the link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brinonix.BACnet;
using Meter;
using MeterObjects;
using Xunit;

public class BACnetTests
{
    private readonly MeterLink Link = new MeterLink(12);
    private readonly BACnetDevice Meter;
    private readonly AnalogInput Voltage = new AnalogInputs().Phase[0].RmsVoltage.Continuous;
    private readonly MultiStateValue Technology = new MultiStateValues().SystemCurrentSensorTechnology;
    private readonly Accumulator Pulses = new Accumulators().PulseInput1;

    public BACnetTests()
    {
        // xUnit builds a new instance for each test, so every test gets its own link and client.
        // The client is addressed at 12, the number the link was built with, and raw sends use 12
        // as well.
        Meter = new BACnetDevice(Link, 12);
    }

    [Fact]
    public void ReadsAValueAndAnArray()
    {
        Assert.Equal(230.4f, (float)Meter.ReadProperty(Voltage.GetPropertyReference(BACnetProperty.PresentValue)));
        BACnetArray List = Assert.IsType<BACnetArray>(Meter.ReadProperty(Link.Device.GetPropertyReference(BACnetProperty.ObjectList)));
        Assert.Contains(List.Value, ID => ID.Equals(Voltage.ID));
        // In BACnet, reading an array property at index 0 returns its length, so this compares
        // that count with the full list just read.
        Assert.Equal((uint)List.Value.Count, (uint)Meter.ReadProperty(new BACnetProperty(Link.Device, BACnetProperty.ObjectList, 0)));
    }

    [Fact]
    public void ReadsSeveralAtOnce()
    {
        BACnetValueGroup Values = Meter.ReadMultiple(new[]
        {
            Voltage.GetPropertyReference(BACnetProperty.Units),
            Technology.GetPropertyReference(BACnetProperty.PresentValue),
            Pulses.GetPropertyReference((uint)BACnetPropertyID.PropPrescale),
            Pulses.GetPropertyReference(BACnetProperty.Description)
        });
        // Results can be looked up by the object they belong to or by property ID. Each object
        // appears once in this read, so either key finds one value.
        Assert.Equal((uint)BACnetUnits.Volts, (uint)Values[Voltage]);
        Assert.Equal(MultiStateValues.SystemSensorTechValue.CT, (MultiStateValues.SystemSensorTechValue)(uint)Values[Technology]);
        Assert.Equal(10u, Assert.IsType<BACnetPrescale>(Values[(uint)BACnetPropertyID.PropPrescale]).Divisor);
        // A property the meter lacks does not fail the whole read: its slot holds an error value,
        // and that value's text is what is compared here.
        Assert.Equal("Property Error: Unknown Property", Values[BACnetProperty.Description].ToString());
    }

    [Fact]
    public void WritesWithPriorityAndReadsBack()
    {
        BACnetProperty Identify = new BinaryValues().IdentifyMeter.GetPropertyReference(BACnetProperty.PresentValue);
        // Priority 8 lies within BACnet's 1 to 16 range, and the write at 17 is refused with
        // ArgumentOutOfRangeException.
        Meter.WriteProperty(Identify, new BACnetEnumerated(1), 8);
        Assert.Equal(1u, (uint)Meter.ReadProperty(Identify));
        Assert.Throws<ArgumentOutOfRangeException>(() => Meter.WriteProperty(Identify, new BACnetEnumerated(0), 17));
    }

    [Fact]
    public void WriteMultiplePutsArrayItemsAtTheirIndicesAndSkipsNulls()
    {
        BACnetProperty Texts = Technology.GetPropertyReference(MeterLink.StateText);
        List<BACnetValue> Before = ((BACnetArray)Meter.ReadProperty(Texts)).Value;
        // A null item leaves its array slot unchanged, so only indices 1 and 3 change. The
        // expected list also shows that the array holds at least five texts.
        Meter.WriteProperty(Texts, new BACnetArray(new List<BACnetValue> { null, new BACnetCharString("Mixed"), null, new BACnetCharString("Coil") }));
        List<string> After = ((BACnetArray)Meter.ReadProperty(Texts)).Value.Select(Text => (string)Text).ToList();
        Assert.Equal(new[] { (string)Before[0], "Mixed", (string)Before[2], "Coil", (string)Before[4] }, After);
    }

    [Fact]
    public void ReadsAFileInChunks()
    {
        byte[] Data = Meter.ReadFile(Link.File);
        Assert.Equal(1000, Data.Length);
        // Each byte is i * 7 cut to eight bits, so byte 40 is 280 - 256 = 24. A chunk seam that
        // dropped or repeated bytes would shift every value after it.
        Assert.Equal(Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)), Data);
    }

    [Fact]
    public void ReadsAGroup()
    {
        BACnetValueGroup Members = Meter.ReadPropertyGroup(Link.Group.GetPropertyReference(BACnetProperty.PresentValue));
        Assert.Equal(3, Members.Count);
        Assert.Equal(230.4f, (float)Members[Voltage]);
        Assert.Equal(1523u, (uint)Members[Pulses]);
    }

    [Fact]
    public void DiscoversAndSynchronises()
    {
        // WhoHas returns null, not an empty list, when nothing is found. The ID form matches only
        // inside the given instance range, so 3000 to 4000 finds the voltage and 1 to 10 finds
        // nothing.
        BACnetDevice.IHaveResult Found = Assert.Single(Meter.WhoHas(new BACnetCharString("Pulse input 1")));
        Assert.Equal(Pulses.ID.Value, Found.Object.Value);
        Assert.Equal("Phase 1 RMS voltage", Assert.Single(Meter.WhoHas(Voltage.ID, 3000, 4000)).Name.Value);
        Assert.Null(Meter.WhoHas(new BACnetCharString("No such point")));
        Assert.Null(Meter.WhoHas(Voltage.ID, 1, 10));

        // Exactly one I-Am comes back for the range 3417 to 3417 and for the unlimited form, so
        // the meter's instance is 3417. A range that excludes it yields none.
        Meter.WhoIs(3417, 3417);
        Assert.Single(Link.Wait(BACnetPDU.UnconfirmedService.IAm, TimeSpan.Zero));
        Meter.WhoIs();
        Assert.Single(Link.Wait(BACnetPDU.UnconfirmedService.IAm, TimeSpan.Zero));
        Meter.WhoIs(1, 10);
        Assert.Empty(Link.Wait(BACnetPDU.UnconfirmedService.IAm, TimeSpan.Zero));

        Meter.TimeSynchronization(new DateTime(2030, 6, 15, 10, 20, 30));
        // Only the date is compared, since LocalDate carries no time of day.
        Assert.Equal(new DateTime(2030, 6, 15), ((BACnetDate)Meter.ReadProperty(Link.Device.GetPropertyReference(MeterLink.LocalDate))).Value);
    }

    [Fact]
    public void PrivateTransferReturnsTheResultBlock()
    {
        // The result block holds values one after another, decoded in turn from the same stream:
        // model name, then serial number.
        MemoryStream Result = new MemoryStream(Meter.ConfirmedPrivateTransfer(new BACnetUnsigned(BACnetDevice.VendorID), new BACnetUnsigned(0)));
        Assert.Equal("PM3", (string)BACnetValue.Decode(Result));
        Assert.Equal("B3000417", (string)BACnetValue.Decode(Result));
        // With this canned reply the transfer returns null rather than throwing, so callers must
        // allow for a missing result.
        Assert.Null(new BACnetDevice(new CannedLink(0x09, 0x01, 0x19, 0x00), 1).ConfirmedPrivateTransfer(new BACnetUnsigned(1), new BACnetUnsigned(0)));
    }

    [Fact]
    public void ErrorsComeBackReadable()
    {
        Assert.Equal("Object Error: Unknown Object", Assert.ThrowsAny<Exception>(() => Meter.ReadProperty(new AnalogInput(9999).GetPropertyReference(BACnetProperty.PresentValue))).Message);
        Exception WriteError = Assert.ThrowsAny<Exception>(() => Meter.WriteMultiple(new BACnetValueGroup
        {
            { Voltage.GetPropertyReference(BACnetProperty.PresentValue), new BACnetCharString("high") }
        }));
        // The message names the point as type, instance and property number, here property 85,
        // PresentValue, of AI1420.
        Assert.Equal("Property Error: Invalid Datatype (AI1420.85)", WriteError.Message);

        BACnetConfirmedRequest Unserved = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.ReadRange);
        // The ReadRange request goes out through the link with no body, and the Reject arrives
        // where a ComplexAck was expected.
        Assert.Equal("Expected ComplexAck, got Reject: Unrecognized Service", Assert.ThrowsAny<Exception>(() => Link.Send(Unserved, 12)).Message);
        BACnetProperty Location = Link.Device.GetPropertyReference(BACnetProperty.Location);
        Meter.WriteProperty(Location, new BACnetCharString(new string('x', 500)));
        // The 500-character location is accepted on write, but a reply that carries it needs
        // segmentation, which the meter refuses with an Abort.
        Assert.Equal("Expected ComplexAck, got Abort: Segmentation Not Supported", Assert.ThrowsAny<Exception>(() => Meter.ReadProperty(Location)).Message);
    }

    [Fact]
    public void MismatchedRepliesAreRefused()
    {
        BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.ReadProperty, 5);
        // Setting Reply checks the reply against the request. The first PDU carries invoke ID 6
        // for a request with ID 5; the second carries ID 5 but the ReadPropertyMultiple service.
        Assert.Equal("Invoke ID mismatch: expected 5, got 6", Assert.ThrowsAny<Exception>(() => Request.Reply = BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x30, 0x06, 0x0C })).Message);
        Assert.Equal("Service mismatch: expected ReadProperty got ReadPropertyMultiple", Assert.ThrowsAny<Exception>(() => Request.Reply = BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x30, 0x05, 0x0E })).Message);

        BACnetProperty Asked = Voltage.GetPropertyReference(BACnetProperty.PresentValue);
        // AI1420 is 0x0000058C; AI1421 answers instead, then property 84 instead of 85.
        Assert.StartsWith("Object ID mismatch", Assert.ThrowsAny<Exception>(() => new BACnetDevice(new CannedLink(0x0C, 0x00, 0x00, 0x05, 0x8D, 0x19, 0x55, 0x3E, 0x21, 0x01, 0x3F), 1).ReadProperty(Asked)).Message);
        Assert.StartsWith("Property ID mismatch", Assert.ThrowsAny<Exception>(() => new BACnetDevice(new CannedLink(0x0C, 0x00, 0x00, 0x05, 0x8C, 0x19, 0x54, 0x3E, 0x21, 0x01, 0x3F), 1).ReadProperty(Asked)).Message);
        // The body is correct apart from one trailing zero byte, and that byte alone gets it
        // refused.
        Assert.Equal("Unexpected data: 1 extra bytes", Assert.ThrowsAny<Exception>(() => new BACnetDevice(new CannedLink(0x0C, 0x00, 0x00, 0x05, 0x8C, 0x19, 0x55, 0x3E, 0x21, 0x01, 0x3F, 0x00), 1).ReadProperty(Asked)).Message);
        // A Device may answer under its own instance when asked by another.
        BACnetDevice Any = new BACnetDevice(new CannedLink(0x0C, 0x02, 0x00, 0x0D, 0x59, 0x19, 0x46, 0x3E, 0x71, 0x00, 0x3F), 1);
        // 4194303 is BACnet's wildcard Device instance, so a reply under another instance is
        // accepted and its empty model name is decoded.
        Assert.Equal("", (string)Any.ReadProperty(new BACnetObject(BACnetObjectType.Device, 4194303).GetPropertyReference(BACnetProperty.ModelName)));
    }

    /// <summary>
    /// Answers every confirmed request with a ComplexACK holding the given body.
    /// </summary>
    private class CannedLink : BACnetDataLink
    {
        private readonly byte[] Body;

        public CannedLink(params byte[] Body)
        {
            this.Body = Body;
        }

        public override void Send(BACnetPDU PDU, uint DestAddress)
        {
            BACnetConfirmedRequest Request = (BACnetConfirmedRequest)PDU;
            // The reply header repeats the request's own invoke ID and service, so the client's
            // match checks pass and only the canned body decides the outcome.
            Request.Reply = BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x30, Request.InvokeID, (byte)Request.Service }.Concat(Body).ToArray());
        }

        public override List<BACnetUnconfirmedRequest> Wait(BACnetPDU.UnconfirmedService Type, TimeSpan Timeout)
        {
            // This link never delivers unconfirmed messages, so any discovery through it finds
            // nothing.
            return new List<BACnetUnconfirmedRequest>();
        }
    }
}
