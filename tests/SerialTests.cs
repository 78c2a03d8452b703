/*
 * Tests the serial helpers over PtyPair: ModBus error handling, SerialPortEx opening, transfers
 * and fallback, and the ReadBytes timeout on a frame that stops short. Tests that need custom
 * replies create the pair without a meter and read or write Pair.MeterPort themselves.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Brinonix;
using Brinonix.Common;
using Xunit;

public class SerialTests
{
    [Fact]
    public void ModBusThrowsOnAnExceptionReplyAndABadCrc()
    {
        using (PtyPair Pair = new PtyPair())
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            // The meter answers a read of register 500 with exception code 2, which ModBus turns
            // into an IOException naming the function.
            Assert.Contains("Modbus exception 2 to function 0x03", Assert.Throws<IOException>(() => new ModBus(Port, 1).ReadHoldingRegisters(500, 1)).Message);
        }
        using (PtyPair Pair = new PtyPair(WithMeter: false))
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            new Thread(() =>
            {
                // A holding-register request is 8 bytes: address, function, two-byte start and
                // count, and the CRC; the reply then gives one register with wrong CRC bytes.
                Pair.MeterPort.ReadBytes(8, 2000);
                Pair.MeterPort.Write(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0xDE, 0xAD }, 0, 7);
            }).Start();
            Assert.Contains("bad CRC", Assert.Throws<IOException>(() => new ModBus(Port, 1).ReadHoldingRegisters(123, 1)).Message);
        }
    }

    [Fact]
    public void TryOpenRestoresTheOldPortWhenTheNewOneFails()
    {
        using (PtyPair Pair = new PtyPair(WithMeter: false))
        using (SerialPortEx Port = new SerialPortEx("meter"))
        {
            Assert.True(Port.TryOpen(Pair.ProgramEnd, 9600));
            // With the last argument false a failed open returns false instead of throwing, and
            // the earlier name and baud rate are put back, though the port stays closed.
            Assert.False(Port.TryOpen("/dev/no-such-port", 19200, false));
            Assert.Equal(Pair.ProgramEnd, Port.PortName);
            Assert.Equal(9600, Port.BaudRate);
            Assert.False(Port.IsOpen);
            // Without that argument the failure throws, naming the label given to the constructor,
            // the path and the baud rate.
            Exception Refused = Assert.ThrowsAny<Exception>(() => Port.TryOpen("/dev/no-such-port", 19200));
            Assert.Equal("Could not open the meter port: /dev/no-such-port, 19200", Refused.Message);
            Assert.Equal(Pair.ProgramEnd, Port.PortName);
        }
    }

    [Fact]
    public void TransmitAndReceiveCrossThePair()
    {
        using (PtyPair Pair = new PtyPair(WithMeter: false))
        using (SerialPortEx Port = new SerialPortEx("meter") { PortName = Pair.ProgramEnd })
        {
            Port.Transmit(new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, Pair.MeterPort.ReadBytes(3, 1000));
            Pair.MeterPort.Write(new byte[] { 4, 5 }, 0, 2);
            Assert.Equal(new byte[] { 4, 5 }, Port.Receive(2, Timeout: 1000));
            // Transmit and Receive open the port for the transfer themselves, and it is closed
            // again afterwards.
            Assert.False(Port.IsOpen);
        }
    }

    [Fact]
    public void ReadBytesAbortsAFrameThatStops()
    {
        using (PtyPair Pair = new PtyPair(WithMeter: false))
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            Pair.MeterPort.Write(new byte[] { 7, 8 }, 0, 2);
            // Two of five bytes arrive and then nothing, so after 200 ms ReadBytes throws
            // TimeoutException with the count it had.
            Assert.Equal("Frame abort (2 bytes)", Assert.Throws<TimeoutException>(() => Port.ReadBytes(5, 200)).Message);
        }
    }
}
