using System;

namespace Brinonix.BACnet
{
    /// <summary>
    /// One object of a device, known by its object identifier. Two objects are equal when their
    /// identifiers are, so an object decoded from a reply matches the caller's own.
    /// </summary>
    public class BACnetObject
    {
        public BACnetObjectID ID { get; private set; }

        public BACnetObject(BACnetObjectType Type, uint Instance, bool Hidden = false)
            : this(new BACnetObjectID(Type, Instance, Hidden))
        {
        }

        public BACnetObject(BACnetObjectID ID)
        {
            this.ID = ID;
        }

        public BACnetProperty GetPropertyReference(uint PropertyID)
        {
            return new BACnetProperty(this, PropertyID);
        }

        public override bool Equals(object Other)
        {
            return (Other is BACnetObject) && ID.Equals(((BACnetObject)Other).ID);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}
