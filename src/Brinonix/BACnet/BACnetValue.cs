/*
 * Base of all typed BACnet values. It holds the wrapped .NET value, converts implicitly to and
 * from common .NET types, and provides the tag and length encoding that subclasses share. Decoding
 * peeks at the tag byte to choose a type, then hands over the stream, still positioned on the tag,
 * to that type's static decoder. Equality and hashing go through the wrapped value, not through
 * Type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Brinonix.BACnet
{
    public abstract class BACnetValue : IEnumerable<BACnetValue>
    {
        /// <summary>
        /// The values 0 to 12 are the application tag numbers put in the high nibble. The last
        /// three are above 14, so EncodeTag rejects them.
        /// </summary>
        public enum ApplicationType
        {
            Null,
            Boolean,
            Unsigned,
            Integer,
            Float,
            Double,
            OctetString,
            CharString,
            BitString,
            Enumerated,
            Date,
            Time,
            ObjectID,
            Complex = 0xFD,
            Error = 0xFE,
            Array = 0xFF
        }

        protected enum TagClass
        {
            Application,
            Context
        }

        /// <summary>
        /// Subclasses store their payload here, and the implicit conversions and Equals read it
        /// directly.
        /// </summary>
        protected object _Value;

        public ApplicationType Type
        {
            get { return _Type; }
        }

        public uint? Priority { get; set; }

        private ApplicationType _Type;

        protected BACnetValue(ApplicationType Type, object Value)
        {
            _Type = Type;
            _Value = Value;
            Priority = null;
        }

        /// <summary>
        /// A context tag number selects the context-tagged form; null uses the application tag from
        /// Type.
        /// </summary>
        public abstract void Encode(Stream Stream, int? ContextTag);

        /// <summary>
        /// Encodes the value with its application tag.
        /// </summary>
        public void Encode(Stream Stream)
        {
            Encode(Stream, null);
        }

        public static implicit operator BACnetValue(bool Value)
        {
            return new BACnetBoolean(Value);
        }

        public static implicit operator BACnetValue(uint Value)
        {
            return new BACnetUnsigned(Value);
        }

        /// <summary>
        /// Enum values encode as Enumerated.
        /// </summary>
        public static implicit operator BACnetValue(Enum Value)
        {
            // Convert.ToUInt32 throws OverflowException for a member with a negative value.
            return new BACnetEnumerated(Convert.ToUInt32(Value));
        }

        public static implicit operator BACnetValue(int Value)
        {
            return new BACnetInteger(Value);
        }

        public static implicit operator BACnetValue(float Value)
        {
            return new BACnetFloat(Value);
        }

        public static implicit operator BACnetValue(double Value)
        {
            // Narrows to float, so any precision beyond single precision is lost.
            return new BACnetFloat((float)Value);
        }

        public static implicit operator BACnetValue(byte[] Value)
        {
            return new BACnetOctetString(Value);
        }

        public static implicit operator BACnetValue(string Value)
        {
            return new BACnetCharString(Value);
        }

        public static implicit operator BACnetValue(char[] Value)
        {
            return new BACnetCharString(new string(Value));
        }

        public static implicit operator BACnetValue(bool[] Value)
        {
            return new BACnetBitString(Value);
        }

        public static implicit operator BACnetValue(List<BACnetValue> Values)
        {
            return new BACnetArray(Values);
        }

        public static implicit operator uint(BACnetValue Value)
        {
            // Each conversion out goes through Convert on the wrapped value, so it throws when
            // that value can't convert, for example a string that isn't a number.
            return Convert.ToUInt32(Value._Value);
        }

        public static implicit operator int(BACnetValue Value)
        {
            return Convert.ToInt32(Value._Value);
        }

        public static implicit operator double(BACnetValue Value)
        {
            // A float widened directly carries binary noise: 0.1f becomes 0.100000001490116. Going
            // through the round-trip string gives 0.1 instead.
            if (Value is BACnetFloat)
            {
                float v = ((BACnetFloat)Value).Value;
                string s = v.ToString("R");
                return Double.Parse(s);
            }
            return Convert.ToDouble(Value._Value);
        }

        public static implicit operator float(BACnetValue Value)
        {
            return Convert.ToSingle(Value._Value);
        }

        public static implicit operator bool(BACnetValue Value)
        {
            return Convert.ToBoolean(Value._Value);
        }

        public static implicit operator string(BACnetValue Value)
        {
            return Convert.ToString(Value._Value);
        }

        public static implicit operator char[](BACnetValue Value)
        {
            return Convert.ToString(Value._Value).ToCharArray();
        }

        public static implicit operator byte[](BACnetValue Value)
        {
            // These are direct casts, which throw InvalidCastException unless the wrapped value is
            // exactly that array type.
            return (byte[])Value._Value;
        }

        public static implicit operator bool[](BACnetValue Value)
        {
            return (bool[])Value._Value;
        }

        /// <summary>
        /// The tag number goes in the high nibble and the class in bit 3, which leaves the low
        /// three bits for EncodeLength. For example, context tag 2 gives 0x28, and application
        /// Unsigned (2) gives 0x20.
        /// </summary>
        protected byte EncodeTag(int? ContextTag)
        {
            int Class;
            int Tag;

            if (ContextTag.HasValue)
            {
                Class = 1;
                Tag = ContextTag.Value;
            }
            else
            {
                Class = 0;
                Tag = (int)Type;
            }

            // A number above 14 doesn't fit in the nibble, so it throws.
            if (Tag > 0x0E)
                throw new BACnetException("Tag {0} out of range", Tag);

            return (byte)((Tag << 4) + (Class << 3));
        }

        protected static TagClass GetTagClass(byte Tag)
        {
            return (TagClass)((int)(Tag >> 3) & 0x01);
        }

        /// <summary>
        /// Peeks at one byte and seeks back, so the stream must be seekable and its position is
        /// left unchanged. An application tag throws only when Required. A context tag with another
        /// number returns false in both cases.
        /// </summary>
        public static bool CheckContextTag(Stream Stream, int ExpectedTag, bool Required)
        {
            byte Tag = (byte)Stream.ReadByte();
            Stream.Seek(-1, SeekOrigin.Current);
            if (GetTagClass(Tag) != TagClass.Context)
            {
                if (Required)
                    throw new BACnetException("Expected context tag, got application tag");
                return false;
            }
            if (Tag >> 4 == ExpectedTag)
                return true;

            return false;
        }

        /// <summary>
        /// Lengths 0 to 4 fit in the tag byte. Lengths 5 to 253 take one extra byte. Lengths up to
        /// 65535 take the marker 0xFE and two big-endian bytes, and larger ones take 0xFF and four
        /// bytes. For example, 300 writes tag|5, FE, 01, 2C.
        /// </summary>
        protected static void EncodeLength(Stream Stream, byte Tag, int Length)
        {
            // The tag must arrive with its length bits clear, as EncodeTag produces it.
            if ((Tag & 0x07) != 0)
                throw new Exception("Tag length encoding conflict");
            if (Length < 5)
            {
                Stream.WriteByte((byte)(Tag | Length));
            }
            else
            {
                if (Length < 254)
                {
                    Stream.WriteByte((byte)(Tag | 0x05));
                    Stream.WriteByte((byte)Length);
                }
                else
                {
                    if (Length <= 0xFFFF)
                    {
                        Stream.WriteByte((byte)(Tag | 0x05));
                        Stream.WriteByte(0xFE);
                        Stream.WriteByte((byte)(Length >> 8));
                        Stream.WriteByte((byte)(Length & 0xFF));
                    }
                    else // Extended length
                    {
                        Stream.WriteByte((byte)(Tag | 0x05));
                        Stream.WriteByte(0xFF);
                        Stream.WriteByte((byte)((Length >> 24) & 0xFF));
                        Stream.WriteByte((byte)((Length >> 16) & 0xFF));
                        Stream.WriteByte((byte)((Length >> 8) & 0xFF));
                        Stream.WriteByte((byte)(Length & 0xFF));
                    }
                }
            }
        }

        /// <summary>
        /// Consumes the tag byte and any length bytes, mirroring EncodeLength. Low bits of 6 or 7
        /// throw.
        /// </summary>
        protected static int DecodeLength(Stream Stream)
        {
            int Tag = Stream.ReadByte();

            int Length = Tag & 0x07;

            int j = 0;

            if (Length == 0x05)
            {
                Length = Stream.ReadByte();
            }
            else if (Length > 0x05)
            {
                throw new BACnetException("Invalid tag length: {0}", Length);
            }

            // A one-byte length below 254 is final. The values 254 and 255 mean that two or four
            // more bytes follow.
            if (Length < 254)
                return Length;

            if (Length == 254)
                j = 2;
            else
                j = 4;

            Length = 0;
            // The bytes are read big-endian: FE then 01 2C gives (1 << 8) + 44 = 300.
            while (j-- > 0)
            {
                Length <<= 8;
                Length += Stream.ReadByte();
            }

            return Length;
        }

        /// <summary>
        /// The stream must still sit on the tag byte, because each decoder reads it. Double,
        /// Complex, Error and Array have no case and throw.
        /// </summary>
        public static BACnetValue Decode(Stream Stream, ApplicationType Type)
        {
            switch (Type)
            {
                case (ApplicationType.Null):
                    // The Null decoder's result is dropped, and a fresh BACnetNull is returned.
                    BACnetNull.Decode(Stream);
                    return new BACnetNull();
                case (ApplicationType.Boolean):
                    return new BACnetBoolean(BACnetBoolean.Decode(Stream));
                case (ApplicationType.Unsigned):
                    return new BACnetUnsigned(BACnetUnsigned.Decode(Stream));
                case (ApplicationType.Enumerated):
                    // Enumerated and ObjectID reuse the unsigned decoder and wrap the number it
                    // returns.
                    return new BACnetEnumerated(BACnetUnsigned.Decode(Stream));
                case (ApplicationType.ObjectID):
                    return new BACnetObjectID(BACnetUnsigned.Decode(Stream));
                case (ApplicationType.Integer):
                    return new BACnetInteger(BACnetInteger.Decode(Stream));
                case (ApplicationType.Float):
                    return new BACnetFloat(BACnetFloat.Decode(Stream));
                case (ApplicationType.OctetString):
                    return new BACnetOctetString(BACnetOctetString.Decode(Stream));
                case (ApplicationType.CharString):
                    return new BACnetCharString(BACnetCharString.Decode(Stream));
                case (ApplicationType.BitString):
                    return new BACnetBitString(BACnetBitString.Decode(Stream));
                case (ApplicationType.Date):
                    return BACnetDate.Decode(Stream);
                case (ApplicationType.Time):
                    return BACnetTime.Decode(Stream);
                default:
                    throw new BACnetException("Unsupported application type {0}", Type);
            }
        }

        public static BACnetValue Decode(Stream Stream)
        {
            byte Tag = (byte)Stream.ReadByte();
            // Seeking back lets the chosen decoder read the tag byte again. Context-tagged data
            // can't be typed this way and throws.
            Stream.Seek(-1, SeekOrigin.Current);
            ApplicationType Type = (ApplicationType)(Tag >> 4);
            if (GetTagClass(Tag) == TagClass.Application)
                return Decode(Stream, Type);
            throw new BACnetException("Unknown decode type");
        }

        public virtual IEnumerator<BACnetValue> GetEnumerator()
        {
            // Yields just this value. BACnetArray overrides this to yield its elements, so callers
            // can iterate a single value or an array in the same way.
            yield return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override int GetHashCode()
        {
            // The hash comes from the wrapped value, so non-null values that are Equal get equal
            // hashes.
            if (_Value != null)
                return _Value.GetHashCode();
            return base.GetHashCode();
        }

        public override bool Equals(object Other)
        {
            // Another BACnetValue is compared by wrapped value. Anything else is compared to the
            // wrapped value itself, so a value holding uint 5 equals a boxed 5u but not the int 5.
            if (Other is BACnetValue)
                return this.Equals((BACnetValue)Other);
            if (_Value != null && Other != null)
                return _Value.Equals(Other);
            return false;
        }

        public bool Equals(BACnetValue Other)
        {
            if (Object.ReferenceEquals(Other, null))
                return false;
            // Type isn't compared, so two subclasses wrapping equal payloads are equal. Two null
            // payloads also count as equal.
            if (!Object.ReferenceEquals(_Value, Other._Value))
            {
                if ((_Value == null) || (Other._Value == null))
                    return false;
                if (!_Value.Equals(Other._Value))
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            if (_Value != null)
                return _Value.ToString();
            return base.ToString();
        }
    }
}
