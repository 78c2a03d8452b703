using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Threading;
using Brinonix.Common;

[assembly: InternalsVisibleTo("Meter")]

namespace Brinonix
{
    /// <summary>
    /// Modbus RTU master for one slave address on a serial port that the caller has opened. Each
    /// request waits for its reply; a timeout, a bad CRC, a reply from another address or function,
    /// and an exception reply throw.
    /// </summary>
    public class ModBus
    {
        /// <summary>
        /// Longest wait for the first byte of a reply and between its bytes, in milliseconds.
        /// </summary>
        private const int ReplyTimeout = 500;

        private SerialPort _Port;
        private byte _SlaveAddress;

        public ModBus(SerialPort Port, byte SlaveAddress)
        {
            _Port = Port;
            _SlaveAddress = SlaveAddress;
        }

        /// <summary>
        /// Function 0x03: Count registers from Address, each high byte first.
        /// </summary>
        public ushort[] ReadHoldingRegisters(int Address, int Count)
        {
            byte[] Data = Transact(0x03, (byte)(Address >> 8), (byte)Address, (byte)(Count >> 8), (byte)Count);
            if (Data.Length != Count * 2)
                throw new IOException(string.Format("Modbus reply holds {0} bytes, expected {1}", Data.Length, Count * 2));
            ushort[] Result = new ushort[Count];
            for (int i = 0; i < Count; i++)
                Result[i] = (ushort)((Data[2 * i] << 8) | Data[2 * i + 1]);
            return Result;
        }

        /// <summary>
        /// Function 0x06: writes one register; the slave echoes the request.
        /// </summary>
        public void WriteRegister(int Address, ushort Value)
        {
            Transact(0x06, (byte)(Address >> 8), (byte)Address, (byte)(Value >> 8), (byte)Value);
        }

        /// <summary>
        /// Function 0x11 (Report Server ID): the reply's data after its byte count, one character a
        /// byte.
        /// </summary>
        public string ReadServerId()
        {
            byte[] Data = Transact(0x11);
            char[] Result = new char[Data.Length];
            for (int i = 0; i < Data.Length; i++)
                Result[i] = (char)Data[i];
            return new string(Result);
        }

        /// <summary>
        /// Sends a short burst of Report Server ID requests without waiting for answers, then
        /// discards what came back, so that a slave in automatic baud rate, parity or protocol
        /// mode can lock onto the bus settings.
        /// </summary>
        public void CreateTraffic()
        {
            byte[] Request = BuildFrame(0x11);
            for (int i = 0; i < 5; i++)
            {
                _Port.Write(Request, 0, Request.Length);
                Thread.Sleep(20);
            }
            Thread.Sleep(ReplyTimeout);
            _Port.DiscardInBuffer();
        }

        /// <summary>
        /// Sends one request and returns the data of its reply: after the byte count for reads,
        /// the echoed address and value for a write.
        /// </summary>
        private byte[] Transact(byte Function, params byte[] Data)
        {
            byte[] Request = BuildFrame(Function, Data);
            _Port.DiscardInBuffer();
            _Port.Write(Request, 0, Request.Length);

            byte[] Head = _Port.ReadBytes(3, ReplyTimeout);
            bool Refused = Head[1] == (Function | 0x80);
            // An exception reply ends after its code; a write's echo has three more data bytes;
            // a read's third byte counts the data bytes that follow.
            int Length = Refused ? 0 : (Function == 0x06 ? 3 : Head[2]);
            byte[] Reply = new byte[3 + Length + 2];
            Head.CopyTo(Reply, 0);
            _Port.ReadBytes(Length + 2, ReplyTimeout).CopyTo(Reply, 3);

            if (!CrcMatches(Reply))
                throw new IOException("Modbus reply has a bad CRC");
            if (Reply[0] != _SlaveAddress)
                throw new IOException(string.Format("Modbus reply from address {0}, expected {1}", Reply[0], _SlaveAddress));
            if (Refused)
                throw new IOException(string.Format("Modbus exception {0} to function 0x{1:X2}", Reply[2], Function));
            if (Reply[1] != Function)
                throw new IOException(string.Format("Modbus reply to function 0x{0:X2}, expected 0x{1:X2}", Reply[1], Function));

            int Start = (Function == 0x06) ? 2 : 3;
            byte[] Result = new byte[Reply.Length - 2 - Start];
            Array.Copy(Reply, Start, Result, 0, Result.Length);
            return Result;
        }

        private byte[] BuildFrame(byte Function, params byte[] Data)
        {
            byte[] Result = new byte[Data.Length + 4];
            Result[0] = _SlaveAddress;
            Result[1] = Function;
            Data.CopyTo(Result, 2);
            AppendCrc(Result);
            return Result;
        }

        /// <summary>
        /// Writes the CRC of all but the last two bytes into those two, low byte first.
        /// </summary>
        internal static void AppendCrc(byte[] Frame)
        {
            ushort Value = Crc(Frame, Frame.Length - 2);
            Frame[Frame.Length - 2] = (byte)Value;
            Frame[Frame.Length - 1] = (byte)(Value >> 8);
        }

        /// <summary>
        /// Whether the last two bytes hold the CRC of the others.
        /// </summary>
        internal static bool CrcMatches(byte[] Frame)
        {
            ushort Value = Crc(Frame, Frame.Length - 2);
            return Frame[Frame.Length - 2] == (byte)Value && Frame[Frame.Length - 1] == (byte)(Value >> 8);
        }

        /// <summary>
        /// Modbus CRC-16 (polynomial 0xA001 reflected, initial value 0xFFFF) of the first Length
        /// bytes.
        /// </summary>
        internal static ushort Crc(byte[] Bytes, int Length)
        {
            ushort Value = 0xFFFF;
            for (int i = 0; i < Length; i++)
            {
                Value ^= Bytes[i];
                for (int Bit = 0; Bit < 8; Bit++)
                    Value = (ushort)(((Value & 1) != 0) ? ((Value >> 1) ^ 0xA001) : (Value >> 1));
            }
            return Value;
        }
    }
}
