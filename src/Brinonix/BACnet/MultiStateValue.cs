namespace Brinonix.BACnet
{
    /// <summary>
    /// Device object type for a multi-state value.
    /// </summary>
    public class MultiStateValue : BACnetObject
    {
        public MultiStateValue(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.MultiStateValue, Instance, Hidden)
        {
        }
    }
}
