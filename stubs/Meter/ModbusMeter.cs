// Stand-in for the power meter on its serial line: a Modbus RTU slave that answers Read Holding
// Registers (0x03), Write Single Register (0x06) and Report Server ID (0x11) from a register
// table that writes change. It is not the meter's firmware; it answers as the meter does.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using Brinonix;
using Brinonix.Common;

namespace Meter
{
    public class ModbusMeter
    {
        private const int SlaveAddressRegister = 123;
        private const int LocationRegister = 276;
        private const int LocationRegisters = 16;

        private SerialPort Port;
        private Dictionary<int, ushort> Registers = new Dictionary<int, ushort>
        {
            { 112, 1 }, // automatic protocol
            { 114, 1 }, // automatic baud rate
            { 116, 1 }, // automatic parity
            { 117, 1 }, // automatic data bits
            { 118, 1 }, // automatic stop bits
            { 122, 3 }, // protocol: Modbus RTU
            { SlaveAddressRegister, 1 },
            { 124, 9600 }, // baud rate
            { 126, 2 }, // parity: none
            { 127, 3 }, // data bits: 8
            { 128, 2 } // stop bits: 1
        };

        public string Vendor = "Brinonix Sensors";
        public string Model = "PM3";
        public string SerialNumber = "B3000417";
        public string Firmware = "2.14";

        public ModbusMeter(SerialPort Port, string Location = "Main switchboard")
        {
            this.Port = Port;
            for (int i = 0; i < LocationRegisters; i++)
            {
                char High = 2 * i < Location.Length ? Location[2 * i] : '\0';
                char Low = 2 * i + 1 < Location.Length ? Location[2 * i + 1] : '\0';
                Registers[LocationRegister + i] = (ushort)((High << 8) | Low);
            }
        }

        public byte SlaveAddress
        {
            get { return (byte)Registers[SlaveAddressRegister]; }
        }

        public string Location
        {
            get
            {
                StringBuilder Result = new StringBuilder();
                for (int i = 0; i < LocationRegisters; i++)
                {
                    foreach (char C in new[] { (char)(Registers[LocationRegister + i] >> 8), (char)(Registers[LocationRegister + i] & 0xFF) })
                    {
                        if (C != '\0')
                            Result.Append(C);
                    }
                }
                return Result.ToString();
            }
        }

        /// <summary>
        /// Answers requests until the port is closed. A frame with a bad CRC, or for another
        /// address, gets no answer.
        /// </summary>
        public void Serve()
        {
            try
            {
                while (true)
                {
                    byte[] Head = Port.ReadBytes(2, int.MaxValue);
                    int Rest = (Head[1] == 0x03 || Head[1] == 0x06) ? 6 : 2;
                    byte[] Request = new byte[2 + Rest];
                    Head.CopyTo(Request, 0);
                    try
                    {
                        Port.ReadBytes(Rest, 50).CopyTo(Request, 2);
                    }
                    catch (TimeoutException)
                    {
                        Port.DiscardInBuffer();
                        continue;
                    }
                    if (!ModBus.CrcMatches(Request) || Request[0] != SlaveAddress)
                        continue;
                    byte[] Reply = Answer(Request);
                    ModBus.AppendCrc(Reply);
                    Port.Write(Reply, 0, Reply.Length);
                }
            }
            catch (Exception) when (!Port.IsOpen)
            {
            }
        }

        /// <summary>
        /// The reply to a request for this address, with room for its CRC at the end.
        /// </summary>
        private byte[] Answer(byte[] Request)
        {
            byte Address = Request[0];
            byte Function = Request[1];
            List<byte> Reply = new List<byte> { Address, Function };
            if (Function == 0x11)
            {
                // Report Server ID: server ID, run indicator (on), then the identity text.
                string Text = string.Format("{0} {1} {2} {3} {4}", Vendor, Model, SerialNumber, Firmware, Location);
                Reply.Add((byte)(4 + Text.Length));
                Reply.AddRange(new byte[] { 0x42, 0x58, 0x03, 0xFF });
                foreach (char C in Text)
                    Reply.Add((byte)C);
                Console.WriteLine("Reported server ID: {0}", Text);
                Reply.AddRange(new byte[2]);
                return Reply.ToArray();
            }

            int Register = (Request[2] << 8) | Request[3];
            int Value = (Request[4] << 8) | Request[5];
            switch (Function)
            {
                case 0x03:
                    if (Value < 1 || Value > 125)
                        return Refuse(Address, Function, 3);
                    Reply.Add((byte)(2 * Value));
                    for (int i = Register; i < Register + Value; i++)
                    {
                        if (!Registers.ContainsKey(i))
                            return Refuse(Address, Function, 2);
                        Reply.Add((byte)(Registers[i] >> 8));
                        Reply.Add((byte)Registers[i]);
                    }
                    Console.WriteLine("Read {0} register(s) from {1}", Value, Register);
                    break;
                case 0x06:
                    if (!Registers.ContainsKey(Register))
                        return Refuse(Address, Function, 2);
                    Registers[Register] = (ushort)Value;
                    Reply.AddRange(new[] { Request[2], Request[3], Request[4], Request[5] });
                    Console.WriteLine("Wrote {0} to register {1}", Value, Register);
                    break;
                default:
                    return Refuse(Address, Function, 1);
            }
            Reply.AddRange(new byte[2]);
            return Reply.ToArray();
        }

        private static byte[] Refuse(byte Address, byte Function, byte Code)
        {
            Console.WriteLine("Refused function 0x{0:X2} with exception {1}", Function, Code);
            return new byte[] { Address, (byte)(Function | 0x80), Code, 0, 0 };
        }
    }
}
