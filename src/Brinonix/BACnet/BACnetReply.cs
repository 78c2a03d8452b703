/*
 * Base for replies that carry an invoke ID. After the base reads the header byte, the next byte is
 * taken as the invoke ID, which leaves the stream at the third byte.
 */
using System;


namespace Brinonix.BACnet
{
    public class BACnetReply : BACnetPDU
    {
        public byte InvokeID
        {
            get { return _InvokeID; }
        }

        private byte _InvokeID;

        public BACnetReply(byte[] Buffer)
            : this(Buffer, 0, Buffer.Length)
        {
        }

        public BACnetReply(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            this._InvokeID = (byte)this.ReadByte();
        }
    }
}
