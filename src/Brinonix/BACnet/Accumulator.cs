/*
 * Models an accumulator object. It passes its object type, instance number and hidden flag to
 * BACnetObject, and exposes three properties, each fetched by identifier through the base class's
 * GetPropertyReference.
 */
namespace Brinonix.BACnet
{
    public class Accumulator : BACnetObject
    {
        public Accumulator(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.Accumulator, Instance, Hidden)
        {
        }

        public BACnetProperty PresentValue { get { return GetPropertyReference(BACnetProperty.PresentValue); } }
        public BACnetProperty OutOfService { get { return GetPropertyReference(BACnetProperty.OutOfService); } }
        public BACnetProperty Reliability { get { return GetPropertyReference(BACnetProperty.Reliability); } }
    }
}
