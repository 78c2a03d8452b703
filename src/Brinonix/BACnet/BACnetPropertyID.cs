namespace Brinonix.BACnet
{
    /// <summary>
    /// Property identifiers with their BACnet numbers; the common ones are the numeric fields of
    /// BACnetProperty.
    /// </summary>
    public enum BACnetPropertyID
    {
        PropFileSize = 42,
        PropPrescale = 185,
        PropScale = 187
    }
}
