/*
 * Holds every APDU as a MemoryStream. Outgoing PDUs are written into it byte by byte, and incoming
 * ones wrap a read-only slice of a received buffer. Parse skips the network header of a received
 * buffer and picks a subclass by the high nibble of the first APDU byte. Each subclass constructor
 * then reads its own fields from the shared stream position. Invoke IDs come from one counter
 * shared by the whole process.
 */
using System;
using System.IO;


namespace Brinonix.BACnet
{
    public abstract class BACnetPDU : MemoryStream
    {
        public int Version
        {
            get { return _Version; }
        }

        public PDUType Type
        {
            get { return _Type; }
        }

        private int _Version = 1;
        private PDUType _Type;

        /// <summary>
        /// This counter is shared by all threads and is only changed through Interlocked, so
        /// concurrent callers get distinct values.
        /// </summary>
        private static int NextInvokeID;

        /// <summary>
        /// The byte cast keeps the low eight bits, so the first call returns 1 and IDs run up to
        /// 255, then 0, repeating every 256 calls.
        /// </summary>
        public static byte GetNextInvokeID()
        {
            return (byte)System.Threading.Interlocked.Increment(ref NextInvokeID);
        }

        /// <summary>
        /// Writes the version byte and one more fixed byte. Subclasses append the APDU header after
        /// them.
        /// </summary>
        protected BACnetPDU(PDUType Type, byte InvokeID)
        {
            _Type = Type;
            this.WriteByte((byte)Version);
            this.WriteByte(0x04);
        }

        protected BACnetPDU(PDUType Type)
            : this(Type, GetNextInvokeID())
        {
        }

        /// <summary>
        /// The stream can't be written, and its position 0 is Buffer[Index], so subclasses read
        /// relative to the start of the APDU.
        /// </summary>
        protected BACnetPDU(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count, false)
        {
            // Three bytes cover the header, the invoke ID and the next field that the reply
            // parsers read.
            if (Count < 3)
                throw new InvalidOperationException("Buffer underflow");
            if ((Index + Count) > Buffer.Length)
                throw new InvalidOperationException("Incomplete buffer");
            this.Position = 0;
            // Reading the header byte leaves the position at 1 for the subclass constructors.
            _Type = (PDUType)(this.ReadByte() >> 4);
        }

        /// <summary>
        /// Index and Count are moved past the version byte, the control byte and any addresses, so
        /// the chosen subclass gets a slice that starts at the APDU.
        /// </summary>
        public static BACnetPDU Parse(byte[] Buffer, int Index, int Count)
        {
            if (Count < 3)
                throw new BACnetException("Buffer underflow");
            if ((Index + Count) > Buffer.Length)
                throw new InvalidOperationException("Incomplete buffer");

            int Version = Buffer[Index];
            if (Version != 1)
                throw new BACnetException("Unknown BACnet protocol version {0}", Version);

            // Bits of this control byte decide which optional fields follow it.
            int NPDU = Buffer[Index + 1];
            Index += 2;
            Count -= 2;
            // Skips the two-byte network number, then a length byte plus the address it counts,
            // e.g. length 6 skips 9.
            if ((NPDU & 0x20) != 0) // Destination present
            {
                Index += 2;
                Count -= 2;
                if (Count < 1)
                    throw new BACnetException("Buffer underflow");
                int MACLength = Buffer[Index];
                Index += MACLength + 1;
                Count -= MACLength + 1;
            }
            // The source is laid out as the destination is.
            if ((NPDU & 0x08) != 0)
            {
                Index += 2;
                Count -= 2;
                if (Count < 1)
                    throw new BACnetException("Buffer underflow");
                int MACLength = Buffer[Index];
                Index += MACLength + 1;
                Count -= MACLength + 1;
            }
            // The hop count follows both addresses.
            if ((NPDU & 0x20) != 0)
            {
                Index++;
                Count--;
            }
            // At least the APDU header byte must remain before it is read.
            if (Count < 1)
                throw new BACnetException("Buffer underflow");

            // For example, the bytes 01 00 30 have no addresses and leave Index at 2. Then 0x30 >>
            // 4 is 3, so a BACnetComplexACK is built.
            PDUType Type = (PDUType)(Buffer[Index] >> 4);

            switch (Type)
            {
                case (PDUType.ConfirmedRequest):
                    return new BACnetConfirmedRequest(Buffer, Index, Count);
                case (PDUType.UnconfirmedRequest):
                    return new BACnetUnconfirmedRequest(Buffer, Index, Count);
                case PDUType.SimpleAck:
                    return new BACnetSimpleACK(Buffer, Index, Count);
                case PDUType.ComplexAck:
                    return new BACnetComplexACK(Buffer, Index, Count);
                case PDUType.Error:
                    return new BACnetErrorPDU(Buffer, Index, Count);
                case PDUType.Reject:
                    return new BACnetReject(Buffer, Index, Count);
                case PDUType.Abort:
                    return new BACnetAbort(Buffer, Index, Count);
                // SegmentAck ends up here and throws.
                default:
                    throw new BACnetException("Unsupported reply type", Type);
            }
        }

        public static BACnetPDU Parse(byte[] Buffer)
        {
            return BACnetPDU.Parse(Buffer, 0, Buffer.Length);
        }

        /// <summary>
        /// Order matters: the values 0 to 7 are compared against the high nibble of the header
        /// byte.
        /// </summary>
        public enum PDUType
        {
            ConfirmedRequest,
            UnconfirmedRequest,
            SimpleAck,
            ComplexAck,
            SegmentAck,
            Error,
            Reject,
            Abort
        }

        public enum ConfirmedService
        {
            AcknowledgeAlarm = 0,
            ConfirmedCOVNotification = 1,
            ConfirmedEventNotification = 2,
            GetAlarmSummary = 3,
            GetEnrollmentSummary = 4,
            GetEventInformation = 29,
            SubscribeCOV = 5,
            SubscribeCOVProperty = 28,
            LifeSafetyOperation = 27,
            AtomicFileRead = 6,
            AtomicFileWrite = 7,
            AddListElement = 8,
            RemoveListElement = 9,
            CreateObject = 10,
            DeleteObject = 11,
            ReadProperty = 12,
            ReadPropertyMultiple = 14,
            ReadRange = 26,
            WriteProperty = 15,
            WritePropertyMultiple = 16,
            DeviceCommunicationControl = 17,
            ConfirmedPrivateTransfer = 18,
            ConfirmedTextMessage = 19,
            ReinitializeDevice = 20,
            VTOpen = 21,
            VTClose = 22,
            VTData = 23
        }

        /// <summary>
        /// Declaration order gives the numbers 0 to 10, which form the byte that follows the
        /// unconfirmed header.
        /// </summary>
        public enum UnconfirmedService
        {
            IAm,
            IHave,
            UnconfirmedCOVNotification,
            UnconfirmedEventNotification,
            UnconfirmedPrivateTransfer,
            UnconfirmedTextMessage,
            TimeSynchronization,
            WhoHas,
            WhoIs,
            UTCTimeSynchronization,
            WriteGroup
        }
    }
}
