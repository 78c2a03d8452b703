namespace Brinonix.BACnet
{
    /// <summary>
    /// Device object type for an analog input.
    /// </summary>
    public class AnalogInput : BACnetObject
    {
        public AnalogInput(uint Instance, bool Hidden = false)
            : base(BACnetObjectType.AnalogInput, Instance, Hidden)
        {
        }

        public BACnetProperty Reliability { get { return GetPropertyReference(BACnetProperty.Reliability); } }
    }
}
