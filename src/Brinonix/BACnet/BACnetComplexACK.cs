/*
 * A complex acknowledgement adds no fields of its own. After construction the stream sits just
 * past the service byte, at the start of the service-specific data.
 */
using System;


namespace Brinonix.BACnet
{
    public class BACnetComplexACK : BACnetSimpleACK
    {
        public BACnetComplexACK(byte[] Buffer)
            : this(Buffer, 0, Buffer.Length)
        {
        }

        public BACnetComplexACK(byte[] Buffer, int Index, int Count)
            : base(Buffer, Index, Count)
        {
        }
    }
}
