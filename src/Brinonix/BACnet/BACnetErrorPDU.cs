/*
 * Parses an error reply. It reuses the acknowledgement parsing for the header, invoke ID and
 * service, then decodes the error body from the PDU's own stream. WritePropertyMultiple errors get
 * the richer form, which also names the failing property.
 */
using System;

namespace Brinonix.BACnet
{
    public class BACnetErrorPDU : BACnetSimpleACK
    {
        public BACnetError Error
        {
            get { return _Error; }
        }

        private BACnetError _Error;

        public BACnetErrorPDU(byte[] Buffer)
            : this(Buffer, 0, Buffer.Length)
        {
        }

        public BACnetErrorPDU(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            if (Service == ConfirmedService.WritePropertyMultiple)
                _Error = new BACnetWriteMultipleError(this);
            else
                _Error = new BACnetError(this);
        }

        public override string ToString()
        {
            return Error.ToString();
        }
    }
}
