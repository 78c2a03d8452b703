namespace Brinonix.BACnet
{
    /// <summary>
    /// Device object type for a binary input.
    /// </summary>
    public class BinaryInput : BACnetObject
    {
        public BinaryInput(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.BinaryInput, Instance, Hidden)
        {
        }
    }
}
