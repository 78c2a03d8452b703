/*
 * Parses an acknowledgement. The header and invoke ID come from BACnetReply, and then one byte
 * gives the confirmed service being acknowledged. BACnetComplexACK and BACnetErrorPDU extend this
 * layout.
 */
using System;


namespace Brinonix.BACnet
{
    public class BACnetSimpleACK : BACnetReply
    {
        public ConfirmedService Service
        {
            get { return _Service; }
        }

        private ConfirmedService _Service;

        public BACnetSimpleACK(byte[] Buffer)
            : this(Buffer, 0, Buffer.Length)
        {
        }

        public BACnetSimpleACK(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            this._Service = (ConfirmedService)this.ReadByte();
        }
    }
}
