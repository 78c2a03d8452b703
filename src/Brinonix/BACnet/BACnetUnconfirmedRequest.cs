/*
 * Builds or parses an unconfirmed request, whose APDU is only a header byte and a service byte,
 * with no invoke ID.
 */
using System;

namespace Brinonix.BACnet
{
    public class BACnetUnconfirmedRequest : BACnetPDU
    {
        public UnconfirmedService Service
        {
            get { return _Service; }
        }

        private UnconfirmedService _Service;

        public BACnetUnconfirmedRequest(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            this._Service = (UnconfirmedService)this.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, Service);
        }

        public BACnetUnconfirmedRequest(UnconfirmedService Service)
            : base(PDUType.UnconfirmedRequest, 0)
        {
            this._Service = Service;

            // The header is 0x10 because UnconfirmedRequest is 1. A WhoIs request (8) therefore
            // appends 10 08 after the two bytes the base writes.
            int Header = (int)Type << 4;
            this.WriteByte((byte)Header);
            this.WriteByte((byte)Service);
        }
    }
}
