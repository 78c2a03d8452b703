/*
 * Reads a fixed-length frame from a serial port one byte at a time, polling every millisecond, and
 * throws a TimeoutException naming how many bytes had arrived if the port goes quiet.
 */
using System;
using System.IO.Ports;

namespace Brinonix.Common
{
	public static class Extensions
	{
		public static byte[] ReadBytes(this SerialPort Port, int Length, int Timeout)
		{
			byte[] Result = new byte[Length];
			DateTime Expiration = DateTime.Now.AddMilliseconds(Timeout);

			Port.ReadTimeout = Timeout;
			int Index = 0;
			while(Index < Result.Length)
			{
				DateTime Now = DateTime.Now;
				if (Port.BytesToRead > 0)
				{
					Result[Index++] = (byte)Port.ReadByte();
					// Each byte moves the deadline forward, so Timeout limits the gap between
					// bytes, not the whole frame.
					Expiration = Now.AddMilliseconds(Timeout);
				}
				else
				{
					if(Now >= Expiration)
					{
						string Desc = string.Format("Frame abort ({0} bytes)", Index);
						throw new System.TimeoutException(Desc);
					}
					System.Threading.Thread.Sleep(1);
				}
			}

			return Result;
		}
	}
}
