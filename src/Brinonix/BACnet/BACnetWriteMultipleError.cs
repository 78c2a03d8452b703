/*
 * Decodes the error in a WritePropertyMultiple reply. The base constructor reads the framed error
 * class and code, then a second frame gives the object ID, property ID and optional array index of
 * the write that failed.
 */
using System.IO;
using Brinonix.Common;

namespace Brinonix.BACnet
{
    public class BACnetWriteMultipleError : BACnetError
    {
        private BACnetObjectID _ObjectID;
        private BACnetUnsigned _PropertyID;
        private BACnetUnsigned _ArrayIndex;

        public BACnetObjectID ObjectID
        {
            get { return _ObjectID; }
        }

        public BACnetUnsigned PropertyID
        {
            get { return _PropertyID; }
        }

        public BACnetUnsigned ArrayIndex
        {
            get { return _ArrayIndex; }
        }

        /// <summary>
        /// The order is fixed: the object ID under context tag 0, the property ID under 1, then an
        /// optional array index under 2, followed by the frame's closing byte.
        /// </summary>
        public BACnetWriteMultipleError(Stream Stream) : base(Stream, 1)
        {
            if (Stream.ReadByte() != 0x1E)
                throw new BACnetException("Missing error open tag 1");
            if (!CheckContextTag(Stream, 0, true))
                throw new BACnetException("Expected object ID");
            _ObjectID = BACnetUnsigned.Decode(Stream);
            if (!CheckContextTag(Stream, 1, true))
                throw new BACnetException("Expected property ID");
            _PropertyID = BACnetUnsigned.Decode(Stream);
            if (CheckContextTag(Stream, 2, false))
                _ArrayIndex = BACnetUnsigned.Decode(Stream);
            if (Stream.ReadByte() != 0x1F)
                throw new BACnetException("Missing error close tag 1");
        }

        public override string ToString()
        {
            // The constructor always sets PropertyID, so it can be shown here through
            // BACnetPropertyID.
            return string.Format("{0} Error: {1} ({2}.{3})", Class, Code.ToPrettyString(), ObjectID, (BACnetPropertyID)PropertyID.Value);
        }
    }
}
