/*
 * Feeds raw frames to BACnetPDU.Parse and checks the PDU class it returns and what that class
 * holds: invoke ID and service, error class and code text, reject and abort reasons, and the
 * exceptions for unreadable frames. Each frame starts with version 0x01 and an NPDU control byte,
 * and the APDU type sits in the high nibble of the byte after them.
 */
using Brinonix.BACnet;
using Xunit;

public class PDUTests
{
    [Fact]
    public void AcknowledgementsCarryInvokeIDAndService()
    {
        // 0x20 is a simple ACK, followed by invoke ID 5 and service choice 15, WriteProperty.
        BACnetSimpleACK Simple = Assert.IsType<BACnetSimpleACK>(BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x20, 0x05, 0x0F }));
        Assert.Equal(5, Simple.InvokeID);
        Assert.Equal(BACnetPDU.ConfirmedService.WriteProperty, Simple.Service);

        // A source (NPDU control 0x08) is skipped: network 5, length 2, then the address.
        BACnetComplexACK Complex = Assert.IsType<BACnetComplexACK>(BACnetPDU.Parse(new byte[] { 0x01, 0x08, 0x00, 0x05, 0x02, 0xAA, 0xBB, 0x30, 0x07, 0x0C, 0x21, 0x2A }));
        Assert.Equal(7, Complex.InvokeID);
        Assert.Equal(BACnetPDU.ConfirmedService.ReadProperty, Complex.Service);
        // The complex ACK is itself read by BACnetValue.Decode from after its service choice,
        // where 0x21 0x2A is an unsigned of one octet, 42.
        Assert.Equal(42u, (uint)BACnetValue.Decode(Complex));
        // With a destination as well (0x28), the hop count follows both addresses.
        BACnetUnconfirmedRequest Broadcast = Assert.IsType<BACnetUnconfirmedRequest>(BACnetPDU.Parse(new byte[] { 0x01, 0x28, 0xFF, 0xFF, 0x00, 0x00, 0x05, 0x01, 0x07, 0xFF, 0x10, 0x08, 0x09, 0x05, 0x19, 0x05 }));
        Assert.Equal(BACnetPDU.UnconfirmedService.WhoIs, Broadcast.Service);
    }

    [Fact]
    public void ErrorsNameClassAndCode()
    {
        // 0x50 is an error PDU; the two enumerated values (0x91) after service 0x0C are class 1
        // and code 31, which ToString names.
        BACnetPDU Error = BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x50, 0x03, 0x0C, 0x91, 0x01, 0x91, 0x1F });
        Assert.Equal("Object Error: Unknown Object", Error.ToString());

        // Service 0x10 is WritePropertyMultiple, whose error wraps class and code in context tag 0
        // and adds the object and property in context tag 1, so the detail is a
        // BACnetWriteMultipleError and ToString appends AI390.85.
        BACnetErrorPDU WriteError = (BACnetErrorPDU)BACnetPDU.Parse(new byte[]
        {
            0x01, 0x00, 0x50, 0x03, 0x10,
            0x0E, 0x91, 0x02, 0x91, 0x28, 0x0F,
            0x1E, 0x0C, 0x00, 0x00, 0x01, 0x86, 0x19, 0x55, 0x1F
        });
        BACnetWriteMultipleError Detail = Assert.IsType<BACnetWriteMultipleError>(WriteError.Error);
        Assert.Equal(BACnetError.ErrorCode.WriteAccessDenied, Detail.Code);
        Assert.Equal("Property Error: Write Access Denied (AI390.85)", WriteError.ToString());
    }

    [Fact]
    public void RejectAndAbortGiveTheirReason()
    {
        Assert.Equal("Reject: Unrecognized Service", BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x60, 0x03, 0x09 }).ToString());
        Assert.Equal("Abort: Segmentation Not Supported", BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x70, 0x03, 0x04 }).ToString());
    }

    [Fact]
    public void ParseRefusesWhatItCannotRead()
    {
        // Version 2, a frame cut off after the NPDU control byte, and APDU type 4 each throw with
        // a message naming the cause.
        Assert.Contains("Unknown BACnet protocol version 2", Assert.ThrowsAny<System.Exception>(() => BACnetPDU.Parse(new byte[] { 0x02, 0x00, 0x20, 0x01, 0x0F })).Message);
        Assert.Contains("Buffer underflow", Assert.ThrowsAny<System.Exception>(() => BACnetPDU.Parse(new byte[] { 0x01, 0x00 })).Message);
        Assert.Contains("Unsupported reply type", Assert.ThrowsAny<System.Exception>(() => BACnetPDU.Parse(new byte[] { 0x01, 0x00, 0x40, 0x01, 0x00 })).Message);
    }
}
