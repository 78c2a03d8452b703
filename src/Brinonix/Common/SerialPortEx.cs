using System;
using System.ComponentModel;
using System.IO.Ports;

namespace Brinonix.Common
{
	[DesignerCategory("Code")]
	public class SerialPortEx : SerialPort
	{
		public string FixtureName { get; set; }
		public bool Persistent { get; set; }

		public SerialPortEx(string FixtureName) 
		{
			this.FixtureName = FixtureName;
		}

		/// <summary>
		/// Same port and baud while open only updates persistence. On failure the old name and baud
		/// are restored with the port closed; Persistent throws, otherwise false is returned.
		/// </summary>
		public bool TryOpen(string PortName, int BaudRate, bool Persistent = true)
		{
			lock (this)
			{
				if (this.IsOpen)
				{
					//If the requested configuration matches an existing configuration, then set the persistence and return success.
					if (this.PortName == PortName && this.BaudRate == BaudRate)
					{
						this.Persistent = Persistent;
						return true;
					}
				}

				//Store the old configuration
				string OldPortName = this.PortName;
				int OldBaudRate = this.BaudRate;

				try
				{
					//Close the port only if the new configuration is different
					if (this.IsOpen)
					{
						this.Close();
					}
					this.PortName = PortName;
					this.BaudRate = BaudRate;
					Log.LogMessage(Log.Importance.Info, "Opening {0} at {1} baud", PortName, BaudRate);
					this.Open();
					this.Persistent = Persistent;
					return true;
				}
				catch (Exception E)
				{
					Log.LogException(E, "Fixture Connect");
					this.PortName = OldPortName;
					this.BaudRate = OldBaudRate;
					if (Persistent)
					{
						throw new Exception(string.Format("Could not open the {0} port: {1}, {2}", this.FixtureName, PortName, BaudRate));
					}
					return false;
				}
			}
		}

		public void WriteByte(byte Data)
		{
			Transmit(new byte[] { Data });
		}

		public void Transmit(byte[] Bytes)
		{
			lock (this)
			{
				if (!IsOpen)
				{
					Open();
				}
				Write(Bytes, 0, Bytes.Length);					
			}
		}

		/// <summary>
		/// Blocks until exactly Length bytes arrive; each Read throws TimeoutException after
		/// Timeout ms without data. A non-persistent port is closed afterwards, timeout or not, unless
		/// Partial.
		/// </summary>
		public byte[] Receive(int Length, bool Partial=false, int Timeout=100)
		{
			BaseStream.ReadTimeout = Timeout;
			int Index = 0;
			byte[] Result = new byte[Length];

			try
			{
				while (true)
				{
					int BytesToRead = Length - Index;
					if(BytesToRead <= 0)
					{
						break;
					}
					// Read may return fewer bytes than asked for, hence the loop.
					Index += Read(Result, Index, BytesToRead);
				}
			}
			finally
			{
				lock(this)
				{
					if(!Partial && !Persistent)
					{
						Close();
					}
				}
			}

			return Result;
		}
	}
}
