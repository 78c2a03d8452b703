/*
 * Parses an abort reply. The BACnetReply base consumes the header byte and the invoke ID, and this
 * class reads one more byte as the abort reason.
 */
using System;
using Brinonix.Common;

namespace Brinonix.BACnet
{
    public class BACnetAbort : BACnetReply
    {
        /// <summary>
        /// Members take the numbers 0 to 11 in declaration order, which the reason byte is cast
        /// onto.
        /// </summary>
        public enum AbortReason
        {
            Other,
            BufferOverflow,
            InvalidAPDUInThisState,
            PreemptedByHigherPriorityTask,
            SegmentationNotSupported,
            SecurityError,
            InsufficientSecurity,
            WindowSizeOutOfRange,
            ExceededReplyTime,
            OutOfResources,
            TSMTimeout,
            APDUTooLong,
        }

        public AbortReason Reason
        {
            get { return _Reason; }
        }

        private AbortReason _Reason;

        public BACnetAbort(byte[] Buffer)
            : this(Buffer, 0, Buffer.Length)
        {
        }

        public BACnetAbort(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
            // The reason byte comes straight after the invoke ID, with no service byte as in
            // acknowledgements. The cast does no range check, so an unlisted number is kept as it
            // is.
            this._Reason = (AbortReason)this.ReadByte();
        }

        public override string ToString()
        {
            return string.Format("Abort: {0}", Reason.ToPrettyString());
        }
    }
}
