/*
 * Models a character string value object. It passes its object type, instance number and hidden
 * flag to BACnetObject, and exposes its present value as a property reference.
 */
namespace Brinonix.BACnet
{
    public class CharStringValue : BACnetObject
    {
        public CharStringValue(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.CharStringValue, Instance, Hidden)
        {
        }

        public BACnetProperty PresentValue { get { return GetPropertyReference(BACnetProperty.PresentValue); } }
    }
}
