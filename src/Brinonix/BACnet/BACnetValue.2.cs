using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using Brinonix.Common;

namespace Brinonix.BACnet
{
    /// <summary>
    /// A collection of BACnet property values, accessible by property ID or object/property pair.
    /// </summary>
    public class BACnetValueGroup : Dictionary<BACnetProperty, BACnetValue>
    {
        /// <summary>
        /// Get a property value by ID.  This will throw an exception if the key is not unique.
        /// </summary>
        /// <param name="Property">Numeric property ID.</param>
        /// <returns>If the given key exists with one value the value is returned, otherwise <value>null</value> is returned.</returns>
        public BACnetValue this[uint Property]
        {
            get
            {
                BACnetValue Result = null;
                // The lookup scans every key, so it costs time in proportion to the group size;
                // two keys with the same numeric ID but different objects count as a duplicate and
                // throw.
                foreach (var Item in Keys)
                {
                    // Only the property ID is compared here, so the object part of the key is
                    // ignored.
                    if ((uint)Item.ID == Property)
                    {
                        if (Result == null)
                            Result = base[Item];
                        else
                            throw new BACnetException("Duplicate key {0}", Property);
                    }
                }
                // Returns null when no key matches; a key present with a null value is also
                // indistinguishable from absence.
                return Result;
            }
        }

        /// <summary>
        /// Get a property value by object.  This will throw an exception if the key is not unique.
        /// </summary>
        /// <param name="Object">BACnet object the property belongs to.</param>
        /// <returns>If the given key exists with one value the value is returned, otherwise <value>null</value> is returned.</returns>
        public BACnetValue this[BACnetObject Object]
        {
            get
            {
                BACnetValue Result = null;
                // Same linear scan as the property-ID indexer, but matching on the object part of
                // the key, so several properties of one object throw as a duplicate.
                foreach (var Item in Keys)
                {
                    // Equals is called on the stored key's object, so a key whose Object is null
                    // throws here rather than being skipped.
                    if (Item.Object.Equals(Object))
                    {
                        if (Result == null)
                            Result = base[Item];
                        else
                            throw new BACnetException("Duplicate key {0}", Object);
                    }
                }
                return Result;
            }
        }

        /// <summary>
        /// Merges the given values into this group, overriding any duplicates.
        /// </summary>
        /// <param name="NewValues">Values to be merged.</param>
        public void Merge(BACnetValueGroup NewValues)
        {
            // A null group is treated as empty so callers can merge an optional result without
            // checking.
            if (NewValues == null)
                return;
            foreach (var Item in NewValues)
            {
                // Existing keys are overwritten and new ones added, so the incoming group always
                // wins on conflict.
                if (ContainsKey(Item.Key))
                    base[Item.Key] = Item.Value;
                else
                    Add(Item.Key, Item.Value);
            }
        }
    }

    /// <summary>
    /// A BACnet Null value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 0</remarks>
    public class BACnetNull : BACnetValue
    {
        /// <summary>
        /// The native .net Value, which is null for this class.
        /// </summary>
        /// <remarks>Always null for this class.</remarks>
        public new object Value
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// BACnet Null value constructor.
        /// </summary>
        public BACnetNull()
            : base(ApplicationType.Null, null)
        {
        }

        /// <summary>
        /// Encodes a BACnet Null value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag)
        {
            // A null carries no content octets; only the tag with a zero length is written.
            EncodeLength(Stream, Tag, 0);
        }

        /// <summary>
        /// Encodes a BACnet Null value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag));
        }

        /// <summary>
        /// Decodes a BACnet Null value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Returns null.</returns>
        public static new object Decode(Stream Stream)
        {
            // Any nonzero length is rejected rather than skipped, so the stream is left positioned
            // after the length only.
            int Length = DecodeLength(Stream);
            if (Length != 0)
                throw new BACnetException("Invalid null value: 0x{0:X}", Length);
            return null;
        }
    }

    /// <summary>
    /// A BACnet Boolean value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 1</remarks>
    public class BACnetBoolean : BACnetValue
    {
        /// <summary>
        /// The native .net Value.
        /// </summary>
        public new bool Value { get { return (bool)_Value; } }

        /// <summary>
        /// Converts a <see cref="System.Boolean"/> value to a <see cref="BACnetBoolean"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetBoolean value.</returns>
        public static implicit operator BACnetBoolean(bool Value)
        {
            return new BACnetBoolean(Value);
        }

        /// <summary>
        /// BACnet Boolean value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetBoolean(bool Value)
            : base(ApplicationType.Boolean, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Boolean value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, bool Value)
        {
            byte Temp = (byte)(Value ? 1 : 0);
            // The low three bits of a tag octet carry the length or value, so they are cleared
            // before the boolean is placed.
            Tag &= 0xf8; // Strip old length from tag.
            // Section 20.2.3
            if (GetTagClass(Tag) == TagClass.Context)
            {
                // A context-tagged boolean is written as a tag with length 1 followed by one
                // content octet holding 0 or 1.
                Stream.WriteByte((byte)(Tag | 1));
                Stream.WriteByte(Temp);
            }
            else
            {
                // An application-tagged boolean has no content octet; the value itself lives in
                // the tag's low bits, so the tag octet is 0x10 for false and 0x11 for true.
                Tag += Temp;
                Stream.WriteByte(Tag);
            }
        }

        /// <summary>
        /// Encodes a BACnet Boolean value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Boolean value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns><value>true</value> or <value>false</value> depending on encoded value.</returns>
        public new static bool Decode(Stream Stream)
        {
            // ReadByte returns -1 at end of stream, which this cast turns into 0xFF rather than
            // failing.
            byte Tag = (byte)Stream.ReadByte();
            int Length;
            // The value is in a separate byte if the Tag-Type is CONTEXT-SPECIFIC (see p. 122 in ASHRAE135)
            if (GetTagClass(Tag) == TagClass.Context)
                Length = Stream.ReadByte();
            else
                Length = Tag & 0x07; // See Section 20.2.3
            // Values above 1 are rejected; a context length byte of -1 from end of stream slips
            // through and reads as true.
            if (Length > 1)
                throw new BACnetException("Invalid boolean encoding: {0} bytes", Length);
            return Length != 0;
        }
    }

    /// <summary>
    /// A BACnet Unsigned value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 2</remarks>
    public class BACnetUnsigned : BACnetValue
    {
        /// <summary>
        /// The native .net Value.
        /// </summary>
        public new uint Value { get { return (uint)_Value; } }

        /// <summary>
        /// Converts a <see cref="System.UInt32"/> value to a <see cref="BACnetUnsigned"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetUnsigned value.</returns>
        public static implicit operator BACnetUnsigned(uint Value)
        {
            return new BACnetUnsigned(Value);
        }

        /// <summary>
        /// BACnet Unsigned value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetUnsigned(uint Value)
            : base(ApplicationType.Unsigned, Value)
        {
        }

        /// <summary>
        /// BACnet Unsigned value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        protected BACnetUnsigned(ApplicationType Type, uint Value)
            : base(Type, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Unsigned value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, uint Value)
        {
            // Unsigned values use the fewest big-endian octets that hold them, one to four.
            int Used = 4;

            // Truncate leading zeros
            while (Used > 1 && (Value & 0xff000000) == 0)
            {
                Used--;
                Value <<= 8;
            }

            // The length must be written before the content octets, since it is part of the tag.
            EncodeLength(Stream, Tag, Used);

            for (int i = 0; i < Used; ++i)
            {
                Stream.WriteByte((byte)(Value >> 24));
                Value <<= 8;
            }
        }

        /// <summary>
        /// Encodes a BACnet Unsigned value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Unsigned value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static uint Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            // More than four octets cannot fit a uint, and zero octets is not a valid unsigned, so
            // both are rejected.
            if (Length < 1 || Length > 4)
                throw new BACnetException("Invalid unsigned encoding: {0} bytes", Length);
            uint Result = 0;
            for (int i = 0; i < Length; ++i)
            {
                Result <<= 8;
                // End of stream reads as 0xFF here, so a truncated value decodes silently instead
                // of throwing.
                Result += (byte)Stream.ReadByte();
            }
            return Result;
        }
    }

    /// <summary>
    /// A BACnet Enumerated value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 9</remarks>
    public class BACnetEnumerated : BACnetUnsigned
    {
        /// <summary>
        /// Converts a <see cref="System.UInt32"/> value to a <see cref="BACnetEnumerated"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetEnumerated value.</returns>
        public static implicit operator BACnetEnumerated(uint Value)
        {
            return new BACnetEnumerated(Value);
        }

        /// <summary>
        /// BACnet Enumerated value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetEnumerated(uint Value)
            : base(ApplicationType.Enumerated, Value)
        {
        }
    }

    /// <summary>
    /// A BACnet Object ID value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 12</remarks>
    public class BACnetObjectID : BACnetUnsigned
    {
        // Internal use.
        protected const int HiddenTypeOffset = 768; // = 1024-256.
        // Section 20.2.14
        protected const int TypeShift = 22;
        /// <summary>
        /// Bits 0-21 hold the instance and bits 22-31 the object type, giving 10 type bits (0-1023)
        /// and instances up to 4194303.
        /// </summary>
        protected const int InstanceMask = 4194303; // = (1<<22)-1 = 0x003fffff.

        /// <summary>
        /// The <see cref="BACnetObjectType"/> of this BACnet Object ID.
        /// </summary>
        public BACnetObjectType Type
        {
            get
            {
                // Types at or above 768 are the hidden range; removing the offset maps them back
                // onto the ordinary type numbers. Example: raw type 770 reports type 2, Hidden
                // true.
                uint Temp = Value >> TypeShift;
                if (Temp >= HiddenTypeOffset)
                    Temp -= HiddenTypeOffset;
                return (BACnetObjectType)Temp;
            }
        }

        /// <summary>
        /// Whether this BACnet Object ID is a hidden ID (not known in BACnet).
        /// </summary>
        public bool Hidden
        {
            get
            {
                return (Value >> TypeShift) >= HiddenTypeOffset;
            }
        }

        /// <summary>
        /// The native instance ID of this object.
        /// </summary>
        public uint Instance
        {
            get
            {
                return (Value & InstanceMask);
            }
        }

        /// <summary>
        /// Converts a <see cref="System.UInt32"/> value to a <see cref="BACnetObjectID"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetObjectID value.</returns>
        public static implicit operator BACnetObjectID(uint Value)
        {
            return new BACnetObjectID(Value);
        }

        /// <summary>
        /// BACnet Object ID value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetObjectID(uint Value)
            : base(ApplicationType.ObjectID, Value)
        {
        }

        /// <summary>
        /// BACnet Object ID value constructor.
        /// </summary>
        /// <param name="Type">Type of BACnet object.</param>
        /// <param name="Instance">Instance ID of BACnet object.</param>
        public BACnetObjectID(BACnetObjectType Type, uint Instance, bool Hidden=false)
            : base(ApplicationType.ObjectID, 0)
        {
            // Instance bits above bit 21 would spill into the type field, so they are rejected
            // instead of masked.
            if ((Instance & ~InstanceMask) != 0)
                throw new ArgumentOutOfRangeException("Instance");
            uint T = (uint)Type;
            if (Hidden)
                T |= HiddenTypeOffset;
            // The type must fit in the 10-bit field before shifting, so 1023 is the largest.
            if (T > 1023) // Sec. 20.2.14
                throw new ArgumentOutOfRangeException("Type");
            // Example: type 8 instance 1234 gives (8 << 22) + 1234 = 0x020004D2.
            _Value = (T << TypeShift) + Instance;
        }

        /// <summary>
        /// Encodes a BACnet Object ID value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, uint Value)
        {
            // Object IDs are always four octets; unlike BACnetUnsigned, leading zero octets are
            // kept.
            EncodeLength(Stream, Tag, 4);
            for (int i = 0; i < 4; ++i)
            {
                Stream.WriteByte((byte)(Value >> 24));
                Value <<= 8;
            }
        }

        /// <summary>
        /// Encodes a BACnet Object ID value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Converts a BACnet Object ID to a display format.
        /// </summary>
        /// <returns>Returns a more human-readable format, which this BACnet Object ID object is stringify'd into.</returns>
        /// <remarks>
        /// If the BACnet Object ID is a standard type, then this method uses a shortened name for that type, followed by the instance number.
        /// See <see cref="ShortTypeNames"/> for the list of well-known type names that are shortened.
        /// All other values are rendered in the form 'TYPE instance'.
        /// </remarks>
        public override string ToString()
        {
            // Short names have no separator, so AnalogInput 3 renders as AI3; the hidden flag is
            // not shown because Type already strips it.
            if (ShortTypeNames.ContainsKey(Type))
                return ShortTypeNames[Type] + Instance;
            else
                return string.Format("'{0} {1}'", Type.ToPrettyString(), Instance);
        }

        /// <summary>
        /// Object types missing from this table fall back to the spaced enum name in quotes.
        /// </summary>
        static Dictionary<BACnetObjectType, string> ShortTypeNames = new Dictionary<BACnetObjectType, string>()
        {
            { BACnetObjectType.AnalogInput, "AI" },
            { BACnetObjectType.AnalogOutput, "AO" },
            { BACnetObjectType.AnalogValue, "AV" },
            { BACnetObjectType.BinaryInput, "BI" },
            { BACnetObjectType.BinaryOutput, "BO" },
            { BACnetObjectType.BinaryValue, "BV" },
            { BACnetObjectType.Calendar, "CAL" },
            { BACnetObjectType.Command, "CMD" },
            { BACnetObjectType.Device, "DEV" },
            { BACnetObjectType.File, "F" },
            { BACnetObjectType.Group, "G" },
            { BACnetObjectType.MultiStateInput, "MSI" },
            { BACnetObjectType.MultiStateOutput, "MSO" },
            { BACnetObjectType.Program, "PGM" },
            { BACnetObjectType.Schedule, "SCH" },
            { BACnetObjectType.Averaging, "AVG" },
            { BACnetObjectType.MultiStateValue, "MSV" },
            { BACnetObjectType.TrendLog, "TL" },
            { BACnetObjectType.Accumulator, "ACC" },
            { BACnetObjectType.PulseConverter, "PC" },
            { BACnetObjectType.TrendLogMultiple, "TLM" },
            { BACnetObjectType.StructuredView, "SV" },
            { BACnetObjectType.BitStringValue, "BIT" },
            { BACnetObjectType.CharStringValue, "CHR" },
            { BACnetObjectType.NetworkPort, "NP" },
        };
    }

    /// <summary>
    /// A BACnet Integer value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 3</remarks>
    public class BACnetInteger : BACnetValue
    {
        /// <summary>
        /// The native .NET Data Value.
        /// </summary>
        public new int Value { get { return (int)_Value; } }

        /// <summary>
        /// Converts a <see cref="System.Int32"/> value to a <see cref="BACnetInteger"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetInteger value.</returns>
        public static implicit operator BACnetInteger(int Value)
        {
            return new BACnetInteger(Value);
        }

        public BACnetInteger(int Value)
            : base(ApplicationType.Integer, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Integer value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, int Value)
        {
            // Signed values use the fewest two's-complement octets that keep the sign, one to
            // four.
            int Used = 4;

            // Truncate leading zeros/ones
            while (Used > 1)
            {
                // An octet is dropped only if shifting it out and sign-extending back gives the
                // same number, meaning the top octet was pure sign. Example: -2 (0xFFFFFFFE)
                // shrinks to one octet FE; 128 stays two octets 00 80 so it is not read back as
                // -128.
                int Temp = Value << 8;
                int Out = Temp >> 8;
                if (Out != Value)
                    break;
                Used--;
                Value = Temp;
            }

            // Write
            EncodeLength(Stream, Tag, Used);
            for (int i = 0; i < Used; ++i)
            {
                Stream.WriteByte((byte)(Value >> 24));
                Value <<= 8;
            }
        }

        /// <summary>
        /// Encodes a BACnet Integer value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Integer value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static int Decode(Stream Stream)
        {
            // Lengths outside 1-4 are rejected for the same reason as unsigned decoding.
            int Length = DecodeLength(Stream);
            if (Length < 1 || Length > 4)
                throw new BACnetException("Invalid integer encoding: {0} bytes", Length);
            int Temp = 0;
            int i;
            for (i = 0; i < Length; ++i)
            {
                Temp <<= 8;
                Temp += (byte)Stream.ReadByte();
            }

            // Manually sign extend
            int ShiftWidth = (4 - Length) * 8;
            Temp <<= ShiftWidth;
            Temp >>= ShiftWidth;

            return Temp;
        }
    }

    /// <summary>
    /// A BACnet Float value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 4</remarks>
    public class BACnetFloat : BACnetValue
    {
        /// <summary>
        /// The native .NET Data Value.
        /// </summary>
        public new float Value { get { return (float)_Value; } }

        /// <summary>
        /// Converts a <see cref="System.Single"/> value to a <see cref="BACnetFloat"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetFloat value.</returns>
        public static implicit operator BACnetFloat(float Value)
        {
            return new BACnetFloat(Value);
        }

        /// <summary>
        /// Converts a <see cref="System.Double"/> value to a <see cref="BACnetFloat"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>Rounded BACnetFloat value.</returns>
        /// <remarks>Note that the result of this conversion may be subject to rounding issues due to the loss of precision when converting between floats and doubles.</remarks>
        public static implicit operator BACnetFloat(double Value)
        {
            return new BACnetFloat((float)Value);
        }

        /// <summary>
        /// BACnet Float value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetFloat(float Value)
            : base(ApplicationType.Float, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Float value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, float Value)
        {
            // BitConverter uses machine byte order; reversing on little-endian hosts gives the
            // big-endian IEEE 754 order used on the wire.
            byte[] Out = BitConverter.GetBytes(Value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(Out);

            EncodeLength(Stream, Tag, 4);
            Stream.Write(Out, 0, 4);
        }

        /// <summary>
        /// Encodes a BACnet Float value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Float value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static float Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            if (Length != 4)
                throw new BACnetException("Invalid float encoding: {0} bytes", Length);
            byte[] In = new byte[4];
            // Read's return value is ignored, so a short stream leaves trailing zero octets in the
            // buffer.
            Stream.Read(In, 0, 4);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(In);
            return BitConverter.ToSingle(In, 0);
        }
    }

    /// <summary>
    /// A BACnet Double value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 5</remarks>
    public class BACnetDouble : BACnetValue
    {
        /// <summary>
        /// The native .NET Data Value.
        /// </summary>
        public new double Value { get { return (double)_Value; } }

        /// <summary>
        /// Converts a <see cref="System.Double"/> value to a <see cref="BACnetDouble"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetDouble value.</returns>
        public static implicit operator BACnetDouble(double Value)
        {
            return new BACnetDouble(Value);
        }

        /// <summary>
        /// Converts a <see cref="System.Single"/> value to a <see cref="BACnetDouble"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetDouble value.</returns>
        /// <remarks>Note that the result of this conversion may be subject to rounding issues due to the gain of precision when converting between floats and doubles.</remarks>
        public static implicit operator BACnetDouble(float Value)
        {
            return new BACnetDouble(Value);
        }

        /// <summary>
        /// BACnet Double value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetDouble(double Value)
            : base(ApplicationType.Double, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Double value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, double Value)
        {
            // Same big-endian conversion as floats, with eight octets.
            byte[] Out = BitConverter.GetBytes(Value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(Out);

            EncodeLength(Stream, Tag, 8);
            Stream.Write(Out, 0, 8);
        }

        /// <summary>
        /// Encodes a BACnet Double value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Double value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static double Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            if (Length != 8)
                throw new BACnetException("Invalid double encoding: {0} bytes", Length);
            byte[] In = new byte[8];
            // As with floats, a short read is not detected and leaves zero octets.
            Stream.Read(In, 0, 8);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(In);
            return BitConverter.ToDouble(In, 0);
        }
    }

    /// <summary>
    /// A BACnet Character String value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 7</remarks>
    public class BACnetCharString : BACnetValue
    {
        /// <summary>
        /// The native .NET Data Value.
        /// </summary>
        public new string Value { get { return (string)_Value; } }

        /// <summary>
        /// Converts a <see cref="System.String"/> value to a <see cref="BACnetCharString"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetCharString value.</returns>
        public static implicit operator BACnetCharString(string Value)
        {
            return new BACnetCharString(Value);
        }

        /// <summary>
        /// Converts a <see cref="System.String"/> value to a <see cref="BACnetCharString"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetCharString value.</returns>
        public static implicit operator BACnetCharString(char[] Value)
        {
            return new BACnetCharString(new string(Value));
        }

        /// <summary>
        /// BACnet Character String constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetCharString(string Value)
            : base(ApplicationType.CharString, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Character String value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, string Value)
        {
            // A null string throws here from the encoder.
            byte[] ByteValue = Encoding.UTF8.GetBytes(Value);
            // Encode character encoding as part of length
            EncodeLength(Stream, Tag, ByteValue.Length + 1);
            // Character set 0 is written to match the UTF-8 text that follows.
            Stream.WriteByte(0); // Character encoding
            Stream.Write(ByteValue, 0, ByteValue.Length);
        }

        /// <summary>
        /// Encodes a BACnet Character String value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Character String value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static string Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            // Length 0 has no room for the character-set octet that every character string must
            // start with.
            if (Length == 0)
                throw new BACnetException("Missing character set encoding");
            // On seekable streams the length is checked against the remaining bytes before
            // allocating, so a corrupt length cannot cause a huge allocation.
            if (Length < 0 || (Stream.CanSeek && Length > Stream.Length - Stream.Position))
                throw new BACnetException("Invalid character string length: {0} bytes", Length);
            int Charset = Stream.ReadByte();
            // Only UTF-8 supported (see p. 848 in ASHRAE135)
            if (Charset != 0)
                throw new BACnetException("Unsupported character set: {0}", Charset);
            // The character-set octet is already consumed, so the text is one octet shorter than
            // the encoded length.
            byte[] Out = new byte[Length - 1];
            Stream.Read(Out, 0, Out.Length);
            return Encoding.UTF8.GetString(Out, 0, Out.Length);
        }
    }

    /// <summary>
    /// A BACnet Octet String value.
    /// </summary>
    /// <remarks>BACnet Tag Type: 6</remarks>
    public class BACnetOctetString : BACnetValue
    {
        /// <summary>
        /// The native .NET Data Value.
        /// </summary>
        public new byte[] Value { get { return (byte[])_Value; } }

        /// <summary>
        /// Converts a byte array to a <see cref="BACnetOctetString"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetOctetString value.</returns>
        public static implicit operator BACnetOctetString(byte[] Value)
        {
            return new BACnetOctetString(Value);
        }

        /// <summary>
        /// BACnet Octet String value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetOctetString(byte[] Value)
            : base(ApplicationType.OctetString, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Octet String value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, byte[] Value)
        {
            // A null octet string encodes as an empty one.
            int Length = (Value == null) ? 0 : Value.Length;
            EncodeLength(Stream, Tag, Length);
            if (Value != null)
                Stream.Write(Value, 0, Value.Length);
        }

        /// <summary>
        /// Encodes a BACnet Octet String value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Octet String value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static byte[] Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            // Same bounds check as character strings; on non-seekable streams an oversized length
            // is only bounded by memory.
            if (Length < 0 || (Stream.CanSeek && Length > Stream.Length - Stream.Position))
                throw new BACnetException("Invalid octet string length: {0} bytes", Length);
            byte[] Temp = new byte[Length];
            Stream.Read(Temp, 0, Length);
            return Temp;
        }

        /// <summary>
        /// Converts a BACnet Octet String to a display format.
        /// </summary>
        /// <returns>Returns a more human-readable format, which this BACnet Octet String object is stringify'd into.</returns>
        /// <remarks>Each byte in the octet string is converted to a hexadecimal representation and then these hexadecimal representations are separated by spaces.</remarks>
        public override string ToString()
        {
            byte[] Temp = Value;
            if (Temp == null)
                return "";
            // Example: bytes 0A FF render as "0A FF".
            string[] Out = new string[Temp.Length];
            for (int i = 0; i < Temp.Length; ++i)
                Out[i] = Temp[i].ToString("X2");
            return string.Join(" ", Out);
        }
    }

    /// <summary>
    /// A BACnet Bit String value.  This is a variable-length field of boolean values.
    /// </summary>
    /// <remarks>BACnet Tag Type: 8</remarks>
    public class BACnetBitString : BACnetValue
    {
        /// <summary>
        /// The native .NET Data Value.
        /// </summary>
        public new bool[] Value { get { return (bool[])_Value; } }

        /// <summary>
        /// Converts a boolean array to a <see cref="BACnetBitString"/> value when assigning a value of the native type.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        /// <returns>BACnetBitString value.</returns>
        public static implicit operator BACnetBitString(bool[] Value)
        {
            return new BACnetBitString(Value);
        }

        /// <summary>
        /// BACnet Bit String value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetBitString(bool[] Value)
            : base(ApplicationType.BitString, Value)
        {
        }

        /// <summary>
        /// Encodes a BACnet Bit String value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Value">Native data value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, bool[] Value)
        {
            // One octet holds the unused-bit count and the rest hold eight bits each, rounded up.
            // Example: 10 bits give (10 + 15) >> 3 = 3 octets.
            int Length = (Value.Length + 15) >> 3; // Length is in bytes, with bit count at the beginning.
            int Tail = Value.Length % 8;
            // Number of unused low bits in the last octet, 0 when the bits fill it exactly.
            // Example: 10 bits give 6.
            int TailCount = (8 - Tail) % 8;
            EncodeLength(Stream, Tag, Length);

            // The first octet written by the loop at i = 0 is this unused-bit count, before any
            // bit is packed.
            int Temp = TailCount;
            for (int i = 0; i < Value.Length; ++i)
            {
                // At every eighth bit the finished octet is flushed; for i = 0 that flush writes
                // the unused-bit count instead.
                if ((i % 8) == 0)
                {
                    Stream.WriteByte((byte)Temp);
                    Temp = 0;
                }
                Temp <<= 1;
                if (Value[i])
                    ++Temp;
            }
            // The final partial octet is left-aligned so its unused bits sit at the bottom; the
            // shift also works for an exact fill, where it shifts by 0.
            Stream.WriteByte((byte)(Temp << TailCount));
        }

        /// <summary>
        /// Encodes a BACnet Bit String value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Value);
        }

        /// <summary>
        /// Decodes a BACnet Bit String value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static bool[] Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            // A bit string always has at least its unused-bit count octet.
            if (Length == 0)
                throw new BACnetException("Invalid bit string encoding: 0 bytes");
            if (Length < 0 || (Stream.CanSeek && Length > Stream.Length - Stream.Position))
                throw new BACnetException("Invalid bit string length: {0} bytes", Length);
            int Remaining = Stream.ReadByte();
            // More than seven unused bits is impossible, and a string with no data octets cannot
            // have unused bits.
            if (Remaining < 0 || Remaining > 7 || (Length == 1 && Remaining > 0))
                throw new BACnetException("Invalid bit string remainder: {0} bits", Remaining);
            // Example: length 3 with 6 unused gives (3 - 1) * 8 - 6 = 10 bits.
            bool[] Out = new bool[(Length - 1) * 8 - Remaining];
            int Temp = 0;
            for (int i = 0; i < Out.Length; ++i)
            {
                // Bits are read most significant first, matching how the encoder packs them.
                if ((i % 8) == 0)
                    Temp = Stream.ReadByte();
                // Temp keeps shifting past 8 bits, but only bit 7 is tested, so higher bits are
                // ignored.
                if ((Temp & 128) != 0)
                    Out[i] = true;
                Temp <<= 1;
            }
            return Out;
        }

        /// <summary>
        /// A simple display form of this class, as a comma-separated list of bit values.
        /// </summary>
        /// <returns>A simple display form of this class.</returns>
        public override string ToString()
        {
            bool[] Temp = Value;
            if (Temp == null)
                return "";
            string[] Out = new string[Temp.Length];
            for (int i = 0; i < Temp.Length; ++i)
                Out[i] = Temp[i] ? "1" : "0";
            // Example: true, false, true renders as "1,0,1".
            return string.Join(",", Out);
        }
    }

    /// <summary>
    /// A BACnet Date value.  The entire structure is in local time, and the wildcard value is supported for all components of this structure.
    /// </summary>
    /// <remarks>BACnet Tag Type: 10</remarks>
    public class BACnetDate : BACnetValue
    {
        /// <summary>
        /// An unspecified (wildcard) value for a component of the date.
        /// </summary>
        public const int Undefined = 255;

        // Internal use.
        private const int ZeroYear = 1900;

        /// <summary>
        /// These fields hold the full year and raw month, day and weekday, with 255 meaning a
        /// wildcard.
        /// </summary>
        private int _Year;
        private int _Month;
        private int _Day;
        private DayOfWeek _DayOfWeek;

        /// <summary>
        /// The year number (since 1900, 1900+255 = 2155 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Year
        {
            get
            {
                return _Year;
            }
        }

        /// <summary>
        /// The month number (1-12, 255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Month
        {
            get
            {
                return _Month;
            }
        }

        /// <summary>
        /// The day number (1-31, 255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Day
        {
            get
            {
                return _Day;
            }
        }

        /// <summary>
        /// The day number in the week (255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public DayOfWeek DayOfWeek
        {
            get
            {
                return _DayOfWeek;
            }
        }

        /// <summary>
        /// Attempts to convert the BACnet date to a .NET standard date time retaining only the date information.
        /// </summary>
        /// <returns>The equivalent .NET standard date time value of this BACnet date value.</returns>
        /// <exception cref="BACnetException">Thrown if this BACnet date has a wildcard value for any of the year, month or day.  Because this class supports wildcard values for each component a BACnet date value is not guaranteed to be representable in a .NET standard date time value.</exception>
        public DateTime Value
        {
            get
            {
                // A wildcard year is stored as 1900 + 255, since decoding adds the base year to
                // the raw octet.
                if (Year == ZeroYear + BACnetDate.Undefined)
                    throw new BACnetException("Wildcard year");
                if (Month == BACnetDate.Undefined)
                    throw new BACnetException("Wildcard month");
                if (Day == BACnetDate.Undefined)
                    throw new BACnetException("Wildcard day");

                // Out-of-range but non-wildcard parts reach the DateTime constructor and throw
                // ArgumentOutOfRangeException there.
                return new DateTime(Year, Month, Day);
            }
        }

        /// <summary>
        /// BACnet Date value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetDate(DateTime Value)
            : base(ApplicationType.Date, null)
        {
            _Year = Value.Year;
            _Month = Value.Month;
            _Day = Value.Day;
            _DayOfWeek = Value.DayOfWeek;
        }

        /// <summary>
        /// BACnet Date value constructor.
        /// </summary>
        /// <param name="Year">Year value.</param>
        /// <param name="Month">Month value.</param>
        /// <param name="Day">Day of month value.</param>
        /// <param name="DayOfWeek">Day of week value.</param>
        public BACnetDate(int Year, int Month, int Day, DayOfWeek DayOfWeek)
            : base(ApplicationType.Date, null)
        {
            _Year = Year;
            _Month = Month;
            _Day = Day;
            _DayOfWeek = DayOfWeek;
        }

        /// <summary>
        /// BACnet Date value constructor.
        /// </summary>
        /// <param name="Year">Year value.</param>
        /// <param name="Month">Month value.</param>
        /// <param name="Day">Day of month value.</param>
        /// <remarks>This constructor will use <see cref="DateTime.DayOfWeek"/> to compute an appropriate day of week component value.</remarks>
        public BACnetDate(int Year, int Month, int Day)
            : base(ApplicationType.Date, null)
        {
            _Year = Year;
            _Month = Month;
            _Day = Day;
            // This constructor cannot take wildcards, since DateTime rejects 255 for any part.
            _DayOfWeek = new DateTime(Year, Month, Day).DayOfWeek;
        }

        /// <summary>
        /// Encodes a BACnet Date value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Year">Year value.</param>
        /// <param name="Month">Month value.</param>
        /// <param name="Day">Day of month value.</param>
        /// <param name="DayOfWeek">Day of week value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, int Year, int Month, int Day, DayOfWeek DayOfWeek)
        {
            // Sun is zero in .NET, seven in BACnet.
            int DOW = (DayOfWeek == (DayOfWeek)Undefined) ? Undefined : ((int)DayOfWeek + 6) % 7 + 1;
            EncodeLength(Stream, Tag, 4);
            // The year is stored as an offset from 1900, so only 1900-2155 fit; other years wrap
            // when cast to a byte.
            Stream.WriteByte((byte)(Year - ZeroYear)); // Section 20.2.12
            Stream.WriteByte((byte)Month);
            Stream.WriteByte((byte)Day);
            Stream.WriteByte((byte)DOW);
        }

        /// <summary>
        /// Encodes a BACnet Date value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        public static void Encode(Stream Stream, byte Tag, DateTime Date)
        {
            Encode(Stream, Tag, Date.Year, Date.Month, Date.Day, Date.DayOfWeek);
        }

        /// <summary>
        /// Encodes a BACnet Date value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Year, Month, Day, DayOfWeek);
        }

        /// <summary>
        /// Decodes a BACnet Date value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static BACnetDate Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            if (Length != 4)
                throw new BACnetException("Invalid date encoding: {0} bytes", Length);
            // The 1900 base is added back here, so a wildcard year octet becomes 2155 in Year.
            int Year = Stream.ReadByte() + ZeroYear;
            int Month = Stream.ReadByte();
            int Day = Stream.ReadByte();
            int DayOfWeek = Stream.ReadByte();
            if (DayOfWeek != Undefined)
                DayOfWeek %= 7; // Sun is seven in BACnet, zero in .NET.
            return new BACnetDate(Year, Month, Day, (System.DayOfWeek)DayOfWeek);
        }

        /// <summary>
        /// Converts this BACnet Date value to a human-readable format.
        /// </summary>
        /// <returns>A string representation of this BACnet Date value.</returns>
        /// <remarks>
        /// If a value is "undefined", replaced as follows:
        /// <list type="bullet">
        /// <item><description>Year: 4 Question Marks</description></item>
        /// <item><description>Month: 3 Question Marks</description></item>
        /// <item><description>Day: 2 Question Marks</description></item>
        /// <item><description>Day of Week: 3 Question Marks</description></item>
        /// </list>
        /// </remarks>
        public override string ToString()
        {
            string MonthName;
            if (Month == Undefined)
                MonthName = "???";
            else if (Month >= 1 && Month <= 12)
                MonthName = DateTimeFormatInfo.CurrentInfo.MonthNames[Month - 1].Substring(0, 3).ToUpper();
            else
                MonthName = Month.ToString("D3");
            string DayOfWeekName;
            // Weekday values 7-254 cannot come from decoding but can from the constructors, and
            // are shown as numbers.
            if (DayOfWeek == (DayOfWeek)Undefined)
                DayOfWeekName = "???";
            else if ((int)DayOfWeek < 7)
                DayOfWeekName = DayOfWeek.ToString();
            else
                DayOfWeekName = ((int)DayOfWeek).ToString();
            return string.Format("{0}-{1}-{2} ({3})",
                (Year == ZeroYear + Undefined) ? "????" : Year.ToString("D4"),
                MonthName,
                (Day == Undefined) ? "??" : Day.ToString("D2"),
                DayOfWeekName);
        }
    }

    /// <summary>
    /// A BACnet Time value.  The entire structure is in local time, and the wildcard value is supported for all components of this structure.
    /// </summary>
    /// <remarks>BACnet Tag Type: 11</remarks>
    public class BACnetTime : BACnetValue
    {
        /// <summary>
        /// An unspecified (wildcard) value for a component of the time.
        /// </summary>
        public const int Undefined = 255;

        private int _Hour;
        private int _Minute;
        private int _Second;
        private int _Hundredth;

        /// <summary>
        /// The hour number (0-23, 255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Hour
        {
            get
            {
                return _Hour;
            }
        }

        /// <summary>
        /// The minute number (0-59, 255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Minute
        {
            get
            {
                return _Minute;
            }
        }

        /// <summary>
        /// The second number (0-59, 255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Second
        {
            get
            {
                return _Second;
            }
        }

        /// <summary>
        /// The hundredth of a second number (0-99, 255 is unspecified).
        /// </summary>
        /// <seealso cref="Undefined"/>
        public int Hundredth
        {
            get
            {
                return _Hundredth;
            }
        }

        /// <summary>
        /// Attempts to convert the BACnet time to a .NET standard date time retaining only the time information.
        /// </summary>
        /// <returns>The equivalent .NET standard date time value of this BACnet time value.</returns>
        /// <exception cref="BACnetException">Thrown if this BACnet time has a wildcard value for any of the hour, minute, second or hundredth.  Because this class supports wildcard values for each component a BACnet time value is not guaranteed to be representable in a .NET standard date time value.</exception>
        public DateTime Value
        {
            get
            {
                if (Hour == BACnetTime.Undefined)
                    throw new BACnetException("Wildcard hour field");
                if (Minute == BACnetTime.Undefined)
                    throw new BACnetException("Wildcard minute field");
                if (Second == BACnetTime.Undefined)
                    throw new BACnetException("Wildcard second field");
                if (Hundredth == BACnetTime.Undefined)
                    throw new BACnetException("Wildcard hundredth field");

                // Hundredths become milliseconds, so 99 hundredths give 990 ms; out-of-range parts
                // make DateTime throw.
                return new DateTime(1, 1, 1, Hour, Minute, Second, Hundredth * 10);
            }
        }

        /// <summary>
        /// BACnet Time value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetTime(DateTime Value)
            : base(ApplicationType.Time, null)
        {
            _Hour = Value.Hour;
            _Minute = Value.Minute;
            _Second = Value.Second;
            // Milliseconds are truncated, not rounded, so 999 ms becomes 99 hundredths.
            _Hundredth = Value.Millisecond / 10;
        }

        /// <summary>
        /// BACnet Time value constructor.
        /// </summary>
        /// <param name="Hour">Hour value.</param>
        /// <param name="Minute">Minute value.</param>
        /// <param name="Second">Second value.</param>
        /// <param name="Hundredth">Hundredth of a second value.</param>
        public BACnetTime(int Hour, int Minute, int Second, int Hundredth)
            : base(ApplicationType.Time, null)
        {
            _Hour = Hour;
            _Minute = Minute;
            _Second = Second;
            _Hundredth = Hundredth;
        }

        /// <summary>
        /// Encodes a BACnet Time value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        /// <param name="Hour">Hour value.</param>
        /// <param name="Minute">Minute value.</param>
        /// <param name="Second">Second value.</param>
        /// <param name="Hundredth">Hundredth of a second value.</param>
        /// <remarks>Method is static for consistency with other BACnetValue subclasses.</remarks>
        public new static void Encode(Stream Stream, byte Tag, int Hour, int Minute, int Second, int Hundredth)
        {
            EncodeLength(Stream, Tag, 4);
            // Each part is written as one raw octet with no range check, so 255 carries through as
            // the wildcard.
            Stream.WriteByte((byte)Hour);
            Stream.WriteByte((byte)Minute);
            Stream.WriteByte((byte)Second);
            Stream.WriteByte((byte)Hundredth);
        }

        /// <summary>
        /// Encodes a BACnet Time value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="Tag">BACnet Tag.</param>
        public static void Encode(Stream Stream, byte Tag, DateTime Value)
        {
            Encode(Stream, Tag, Value.Hour, Value.Minute, Value.Second, Value.Millisecond / 10);
        }

        /// <summary>
        /// Encodes a BACnet Time value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">The context tag number for this value, or null if this value is not a context tag.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            Encode(Stream, EncodeTag(ContextTag), Hour, Minute, Second, Hundredth);
        }

        /// <summary>
        /// Decodes a BACnet Time value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        public new static BACnetTime Decode(Stream Stream)
        {
            int Length = DecodeLength(Stream);
            if (Length != 4)
                throw new BACnetException("Invalid time encoding: {0} bytes", Length);
            int Hour = Stream.ReadByte();
            int Minute = Stream.ReadByte();
            int Second = Stream.ReadByte();
            int Hundredth = Stream.ReadByte();
            // Parts are kept as read, so wildcards survive until Value is requested.
            return new BACnetTime(Hour, Minute, Second, Hundredth);
        }

        /// <summary>
        /// Converts this BACnet Time value to a human-readable format.
        /// </summary>
        /// <returns>A string representation of this BACnet Time value.</returns>
        /// <remarks>
        /// If a component is "undefined", replaced as follows:
        /// <list type="bullet">
        /// <item><description>Hour: 2 Question Marks</description></item>
        /// <item><description>Minute: 2 Question Marks</description></item>
        /// <item><description>Second: 2 Question Marks</description></item>
        /// <item><description>Hundredth: 3 Question Marks</description></item>
        /// </list>
        /// </remarks>
        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}.{3}",
                (Hour == Undefined) ? "??" : Hour.ToString("D2"),
                (Minute == Undefined) ? "??" : Minute.ToString("D2"),
                (Second == Undefined) ? "??" : Second.ToString("D2"),
                (Hundredth == Undefined) ? "???" : (Hundredth * 10).ToString("D3"));
        }
    }

    /// <summary>
    /// A BACnet Date/Time value.  The entire structure is in local time, and the wildcard value is supported for all components of each of the date and time elements.
    /// </summary>
    /// <remarks>This value is not one of the BACnet Tag Type values, but is used to pair a <see cref="BACnetDate"/> value with a <see cref="BACnetTime"/> value.</remarks>
    public class BACnetDateTime
    {
        private BACnetDate _Date;
        private BACnetTime _Time;

        public BACnetDate Date
        {
            get
            {
                return _Date;
            }
        }

        public BACnetTime Time
        {
            get
            {
                return _Time;
            }
        }

        /// <summary>
        /// Converts a .NET <see cref="DateTime"/> value to a BACnet date/time value.
        /// </summary>
        /// <param name="Value">A .NET date/time value.</param>
        /// <returns>A BACnet representation of this date/time value.</returns>
        public static implicit operator BACnetDateTime(DateTime Value)
        {
            return new BACnetDateTime(Value);
        }

        /// <summary>
        /// Converts a BACnet date/time value to a .NET <see cref="DateTime"/> value.
        /// </summary>
        /// <param name="Value">A BACnet date/time value.</param>
        /// <returns>A .NET date/time representation of this date/time value.</returns>
        public static implicit operator DateTime(BACnetDateTime Value)
        {
            // Wildcard parts are not checked here, so a 255 in any part makes DateTime throw;
            // hundredths are dropped.
            return new DateTime(Value.Date.Year, Value.Date.Month, Value.Date.Day,
                Value.Time.Hour, Value.Time.Minute, Value.Time.Second);
        }

        /// <summary>
        /// BACnet Date/Time value constructor.
        /// </summary>
        /// <param name="Value">Native data value.</param>
        public BACnetDateTime(DateTime Value)
        {
            // Date and time are taken from the same DateTime so they describe one instant.
            _Date = new BACnetDate(Value);
            _Time = new BACnetTime(Value);
        }
    }

    /// <summary>
    /// A BACnet Prescale value.
    /// </summary>
    /// <remarks>
    /// This structure is for use in constructed BACnet properties only.  It is not one of the normal BACnet Tag Type values.
    /// </remarks>
    public class BACnetPrescale : BACnetValue
    {
        private uint _Multiplier;
        private uint _Divisor;

        /// <summary>
        /// The scale multiplier factor.
        /// </summary>
        public uint Multiplier
        {
            get
            {
                return _Multiplier;
            }
        }

        /// <summary>
        /// The scale divisor factor.
        /// </summary>
        public uint Divisor
        {
            get
            {
                return _Divisor;
            }
        }

        /// <summary>
        /// BACnet Prescale value constructor.
        /// </summary>
        /// <param name="Multiplier">Scale multiplier value.</param>
        /// <param name="Divisor">Scale divisor value.</param>
        public BACnetPrescale(uint Multiplier, uint Divisor)
            : base(ApplicationType.Complex, null)
        {
            _Multiplier = Multiplier;
            _Divisor = Divisor;
        }

        /// <summary>
        /// Decodes a BACnet Prescale value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        new public static BACnetPrescale Decode(Stream Stream)
        {
            // Each field must start with its expected context tag; the check consumes the tag
            // before the value is decoded.
            if (!CheckContextTag(Stream, 0, true))
                throw new Exception("Expected context tag 0 (multiplier)");
            uint M = BACnetUnsigned.Decode(Stream);
            if (!CheckContextTag(Stream, 1, true))
                throw new Exception("Expected context tag 1 (divisor)");
            uint D = BACnetUnsigned.Decode(Stream);
            return new BACnetPrescale(M, D);
        }

        /// <summary>
        /// Encodes a BACnet Prescale value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">Context tag prefixed to this value.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            // Prescale is a sequence of two context-tagged fields, so it carries no outer tag of
            // its own.
            if (ContextTag != null)
                throw new ArgumentException("ContextTag must be null");
            // 0x08 is context class with tag number 0; 0x18 is tag number 1. The low length bits
            // are filled in by the encoder.
            BACnetUnsigned.Encode(Stream, 0x08, Multiplier); // Context tag 0
            BACnetUnsigned.Encode(Stream, 0x18, Divisor); // Context tag 1
        }

        /// <summary>
        /// Converts a BACnet Prescale value to a human-readable format.
        /// </summary>
        /// <returns>A string representation of this BACnet Prescale value.</returns>
        public override string ToString()
        {
            // Example: multiplier 1 and divisor 10 render as "1/10".
            return string.Format("{0}/{1}", Multiplier, Divisor);
        }
    }

    /// <summary>
    /// A BACnet Scale value.
    /// </summary>
    /// <remarks>This structure is for use in constructed BACnet properties only.  It is not one of the normal BACnet Tag Type values.</remarks>
    public class BACnetScale : BACnetValue
    {
        /// <summary>
        /// Type of scale value.
        /// </summary>
        public enum ScaleKind
        {
            /// <summary>
            /// Scale is a floating point value.
            /// </summary>
            FloatScale,

            /// <summary>
            /// Scale is an integer value.
            /// </summary>
            IntScale
        }

        /// <summary>
        /// Holds a BACnetFloat or a BACnetInteger; the choice decides which context tag is used.
        /// </summary>
        private BACnetValue _Scale;

        /// <summary>
        /// The actual scale value.
        /// </summary>
        public BACnetValue Scale
        {
            get
            {
                return _Scale;
            }
        }

        /// <summary>
        /// The scale type.
        /// </summary>
        /// <exception cref="Exception">Thrown if the inner scale representation is bad.</exception>
        public ScaleKind ScaleType
        {
            get
            {
                if (_Scale is BACnetFloat)
                    return ScaleKind.FloatScale;
                if (_Scale is BACnetInteger)
                    return ScaleKind.IntScale;
                throw new Exception("Unknown scale type");
            }
        }

        /// <summary>
        /// BACnet Scale value constructor.
        /// </summary>
        /// <param name="Scale">Scale floating point value.</param>
        public BACnetScale(float Scale)
            : base(ApplicationType.Complex, Scale)
        {
            // The base value keeps the native number while this field keeps its typed wrapper used
            // for encoding.
            _Scale = new BACnetFloat(Scale);
        }

        /// <summary>
        /// BACnet Scale value constructor.
        /// </summary>
        /// <param name="Scale">Scale integer value.</param>
        public BACnetScale(int Scale)
            : base(ApplicationType.Complex, Scale)
        {
            _Scale = new BACnetInteger(Scale);
        }

        /// <summary>
        /// Decodes a BACnet Scale value.
        /// </summary>
        /// <param name="Stream">Stream to read from.</param>
        /// <returns>Native data value.</returns>
        new public static BACnetScale Decode(Stream Stream)
        {
            // The first check must not consume the tag, so that the second check can still inspect
            // it when the first fails.
            if (CheckContextTag(Stream, 0, false))
                return new BACnetScale(BACnetFloat.Decode(Stream));
            else if (CheckContextTag(Stream, 1, false))
                return new BACnetScale(BACnetInteger.Decode(Stream));
            throw new Exception("Expected context choice 0 or 1");
        }

        /// <summary>
        /// Encodes a BACnet Scale value.
        /// </summary>
        /// <param name="Stream">Stream to write to.</param>
        /// <param name="ContextTag">Context tag prefixed to this value.</param>
        public override void Encode(Stream Stream, int? ContextTag)
        {
            if (ContextTag != null)
                throw new ArgumentException("ContextTag must be null");

            // Float scale is context choice 0 and integer scale choice 1, mirroring Decode.
            if (_Scale is BACnetFloat)
                _Scale.Encode(Stream, 0);
            else if (_Scale is BACnetInteger)
                _Scale.Encode(Stream, 1);
            else
                throw new Exception("Unknown scale type");
        }

        /// <summary>
        /// Converts a BACnet Scale value to a human-readable format.
        /// </summary>
        /// <returns>A string representation of this BACnet Scale value.</returns>
        public override string ToString()
        {
            return _Scale.ToString();
        }
    }
}
