/*
 * Names one property of a BACnet object by its identifier and an optional array index. Equality
 * works by value, so two references built separately compare equal. The static fields hold
 * property identifier numbers, which object classes such as Accumulator pass to
 * GetPropertyReference.
 */
using System;


namespace Brinonix.BACnet
{
    public class BACnetProperty
    {
        public BACnetUnsigned ID { get; set; }
        public BACnetUnsigned ArrayIndex { get; set; }
        public BACnetObject Object { get; set; }

        public BACnetProperty(BACnetObject Object, BACnetUnsigned PropertyID)
        {
            this.Object = Object;
            this.ID = PropertyID;
        }

        public BACnetProperty(BACnetObject Object, BACnetUnsigned PropertyID, BACnetUnsigned ArrayIndex)
            : this(Object, PropertyID)
        {
            this.ArrayIndex = ArrayIndex;
        }

        public override bool Equals(object Other)
        {
            return(
                (Other is BACnetProperty) &&
                this.Equals((BACnetProperty)Other)
            );
        }

        /// <summary>
        /// Each of the three fields matches when both sides are the same reference (including both
        /// null) or both are non-null and Equal. A null on only one side never matches.
        /// </summary>
        public bool Equals(BACnetProperty Other)
        {
            if (!object.ReferenceEquals(ID, Other.ID))
            {
                if ((ID == null) || (Other.ID == null))
                    return false;
                if (!ID.Equals(Other.ID))
                    return false;
            }
            if (!object.ReferenceEquals(ArrayIndex, Other.ArrayIndex))
            {
                if ((ArrayIndex == null) || (Other.ArrayIndex == null))
                    return false;
                if (!ArrayIndex.Equals(Other.ArrayIndex))
                    return false;
            }
            if (!object.ReferenceEquals(Object, Other.Object))
            {
                if ((Object == null) || (Other.Object == null))
                    return false;
                if (!Object.Equals(Other.Object))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// ArrayIndex is left out of the hash, so references that differ only by index share a
        /// hash, and Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            if (Object != null && ID != null)
                return Object.GetHashCode() ^ ID.GetHashCode();
            if (Object != null)
                return Object.GetHashCode();
            if (ID != null)
                return ID.GetHashCode();
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Object and ID must be set. The output is the object's ID, a dot, the identifier
            // shown through BACnetPropertyID, then [n] when an index exists.
            string Output = string.Format("{0}.{1}", this.Object.ID, (BACnetPropertyID)ID.Value);
            if (ArrayIndex != null)
                Output += string.Format("[{0}]", ArrayIndex.Value);
            return Output;
        }

        /// <summary>
        /// Property identifier numbers, used as the ID when an object builds a reference, as
        /// Accumulator does with PresentValue (85).
        /// </summary>
        public static uint All = 8;
        public static uint ApplicationSoftwareVersion = 12;
        public static uint ChangeOfStateCount = 15;
        public static uint Description = 28;
        public static uint ElapsedActiveTime = 33;
        public static uint EventState = 36;
        public static uint FirmwareRevision = 44;
        public static uint Location = 58;
        public static uint MaxPresentValue = 65;
        public static uint MinPresentValue = 69;
        public static uint ModelName = 70;
        public static uint ObjectID = 75;
        public static uint ObjectList = 76;
        public static uint ObjectName = 77;
        public static uint ObjectType = 79;
        public static uint Optional = 80;
        public static uint OutOfService = 81;
        public static uint PresentValue = 85;
        public static uint Reliability = 103;
        public static uint Resolution = 106;
        public static uint StatusFlags = 111;
        public static uint SystemStatus = 112;
        public static uint Units = 117;
        public static uint UpdateInterval = 118;
        public static uint VendorID = 120;
        public static uint VendorName = 121;
        public static uint Required = 105;
        public static uint PropertyList = 371;
        public static uint SerialNumber = 372;
    }
}
