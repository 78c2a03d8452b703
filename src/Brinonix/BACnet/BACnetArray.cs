/*
 * Wraps a list of values as an Array-typed BACnetValue that can be read but not encoded.
 * Enumerating it yields each element rather than the array itself, as the base class does.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Brinonix.BACnet
{
    public class BACnetArray : BACnetValue
    {
        public List<BACnetValue> Value
        {
            get { return (List<BACnetValue>)_Value; }
        }

        public BACnetArray(List<BACnetValue> Values)
            : base(ApplicationType.Array, Values)
        {
        }

        public override void Encode(Stream Stream, int? ContextTag)
        {
            throw new NotSupportedException();
        }

        public override IEnumerator<BACnetValue> GetEnumerator()
        {
            return Value.GetEnumerator();
        }
    }
}
