/*
 * Represents a confirmed request, either built for sending or parsed from received bytes, and
 * pairs it with at most one reply. The building constructor appends a header, a fixed byte, the
 * invoke ID and the service after the bytes the base writes. The parsing constructor reads the
 * same fields back. Assigning Reply runs CheckReply, which throws unless the reply is an
 * acknowledgement with the same invoke ID and service.
 */
using System;


namespace Brinonix.BACnet
{
    public class BACnetConfirmedRequest : BACnetPDU
    {
        public byte InvokeID
        {
            get { return _InvokeID; }
        }

        private byte _InvokeID;

        public ConfirmedService Service
        {
            get { return _Service; }
        }

        private ConfirmedService _Service;

        public BACnetPDU Reply
        {
            get { return _Reply; }

            set
            {
                // A second assignment throws even if it repeats the first reply, so each request
                // records only one reply.
                if (_Reply != null)
                    throw new BACnetException("Reply already recorded");
                // CheckReply either returns true or throws, so a failed check leaves _Reply null.
                if (CheckReply(value))
                    this._Reply = value;
            }
        }

        private BACnetPDU _Reply;

        public BACnetConfirmedRequest(ConfirmedService Service, byte InvokeID)
            : base(PDUType.ConfirmedRequest, InvokeID)
        {
            this._InvokeID = InvokeID;
            this._Service = Service;
            this._Reply = null;

            // Type is ConfirmedRequest (0), so the header byte is 0x00. A ReadProperty request
            // with invoke ID 5 gives the buffer 01 04 00 03 05 0C.
            int Header = ((int)Type << 4);
            this.WriteByte((byte)Header);
            // This byte takes the position that the parsing constructor reads and discards.
            this.WriteByte(0x03);
            this.WriteByte(InvokeID);
            this.WriteByte((byte)Service);
        }

        /// <summary>
        /// Takes the next value from the shared invoke ID counter, which wraps after 255.
        /// </summary>
        public BACnetConfirmedRequest(ConfirmedService Service)
            : this(Service, BACnetPDU.GetNextInvokeID())
        {
        }

        public BACnetConfirmedRequest(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            this.ReadByte();    // Maximum Returned APDU Size
            this._InvokeID = (byte)this.ReadByte();     // BACnet Invoke ID
            this._Service = (ConfirmedService)this.ReadByte();
        }

        protected bool CheckReply(BACnetPDU Reply)
        {
            // Expected only shapes the error message. Any BACnetSimpleACK passes the type test,
            // including BACnetComplexACK and BACnetErrorPDU, so an error reply with a matching
            // invoke ID and service is accepted as the reply.
            PDUType Expected;
            switch (this.Service)
            {
                // Simple ACK
                case ConfirmedService.WriteProperty:
                case ConfirmedService.WritePropertyMultiple:
                    Expected = PDUType.SimpleAck;
                    break;
                // Complex ACK
                case ConfirmedService.AtomicFileRead:
                case ConfirmedService.ReadProperty:
                case ConfirmedService.ReadPropertyMultiple:
                case ConfirmedService.ConfirmedPrivateTransfer:
                case ConfirmedService.ReadRange:
                    Expected = PDUType.ComplexAck;
                    break;
                default:
                    // A service not listed above can never record a reply.
                    throw new BACnetException("Unsupported {0} reply", Service);
            }

            BACnetSimpleACK ACKReply = Reply as BACnetSimpleACK;
            if (ACKReply == null)
                throw new BACnetException("Expected {0}, got {1}", Expected, Reply.ToString());

            if (ACKReply.InvokeID != InvokeID)
                throw new BACnetException("Invoke ID mismatch: expected {0}, got {1}", InvokeID, ACKReply.InvokeID);
            if (ACKReply.Service != Service)
                throw new BACnetException("Service mismatch: expected {0} got {1}", Service, ACKReply.Service);

            return true;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, Service);
        }
    }
}
