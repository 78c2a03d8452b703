namespace Brinonix.BACnet
{
    /// <summary>
    /// Device object type for an analog value.
    /// </summary>
    public class AnalogValue : BACnetObject
    {
        public AnalogValue(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.AnalogValue, Instance, Hidden)
        {
        }
    }
}
