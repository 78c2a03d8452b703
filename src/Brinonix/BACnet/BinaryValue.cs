namespace Brinonix.BACnet
{
    /// <summary>
    /// Device object type for a binary value.
    /// </summary>
    public class BinaryValue : BACnetObject
    {
        public BinaryValue(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.BinaryValue, Instance, Hidden)
        {
        }
    }
}
