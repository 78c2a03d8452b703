/*
 * Parses a reject reply. BACnetReply takes the header byte and the invoke ID, and the byte after
 * them becomes the reject reason.
 */
using System;
using Brinonix.Common;

namespace Brinonix.BACnet
{
    public class BACnetReject : BACnetReply
    {
        public enum RejectReason
        {
            Other,
            BufferOverflow,
            InconsistentParameters,
            InvalidParameterDataType,
            InvalidTag,
            MissingRequiredParameter,
            ParameterOutOfRange,
            TooManyArguments,
            UndefinedEnumeration,
            UnrecognizedService
        }

        public RejectReason Reason
        {
            get { return _Reason; }
        }

        private RejectReason _Reason;

        public BACnetReject(byte[] Buffer)
            : this(Buffer, 0, Buffer.Length)
        {
        }

        public BACnetReject(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            // No service byte comes before the reason, unlike in acknowledgements. Values past 9
            // still cast, with no check.
            this._Reason = (RejectReason)this.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Reject: {0}", Reason.ToPrettyString());
        }
    }
}
