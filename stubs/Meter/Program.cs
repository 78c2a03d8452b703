// Runs the meter stand-in (ModbusMeter) on the serial port that its command line names.
using System;
using System.IO.Ports;

namespace Meter
{
    static class Program
    {
        static int Main(string[] Args)
        {
            if (Args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono Meter.exe SERIAL-PORT");
                return 2;
            }
            SerialPort Port = new SerialPort(Args[0], 9600, Parity.None, 8, StopBits.One);
            Port.Open();
            ModbusMeter Meter = new ModbusMeter(Port);
            Console.WriteLine("Meter at Modbus address {0} on {1}", Meter.SlaveAddress, Args[0]);
            Meter.Serve();
            return 0;
        }
    }
}
