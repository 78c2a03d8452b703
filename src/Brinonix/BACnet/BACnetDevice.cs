/*
 * Talks to one remote BACnet device over an abstract data link. Confirmed services each have three
 * steps. First they write context-tagged fields into a request. Then they send it to the device
 * address. Finally they parse the request's Reply field by field, checking echoed tags and IDs and
 * throwing BACnetException on any mismatch. The single-property read shares one header parser that
 * takes a decoder delegate, so plain values and grouped values reuse the same checks. Grouped
 * replies are parsed by DecodeMultiple, whose tag base picks the layout. Who-Is, Who-Has and time
 * synchronization go to address 0xFF, and Who-Has then collects I-Have answers for 250 ms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brinonix.BACnet
{
    /// <summary>
    /// Confirmed requests from this class are sent to Address through the data link given at
    /// construction.
    /// </summary>
    public class BACnetDevice
    {
        public const int VendorID = 665;

        /// <summary>
        /// Set to a non-null link by the constructor and visible to subclasses.
        /// </summary>
        protected BACnetDataLink _DataLink;
        private UInt32 _Address;

        public UInt32 Address { get { return _Address; } }

        /// <summary>
        /// Address is not range-checked; any UInt32 is used as the destination for confirmed
        /// requests.
        /// </summary>
        public BACnetDevice(BACnetDataLink DataLink, UInt32 Address)
        {
            if (DataLink == null)
                throw new ArgumentNullException("DataLink required");

            _DataLink = DataLink;
            _Address = Address;
        }

        /// <summary>
        /// Decodes the value part of a read reply; Context is the tag number of the enclosing value
        /// block, which DecodeReadMultiple ignores.
        /// </summary>
        private delegate object DecodePropertyDelegate(Stream Reply, Int32 Context);

        /// <summary>
        /// Encodes object ID (tag 0), property ID (tag 1) and optional array index (tag 2), then
        /// expects the reply to echo them in the same order before OnDecode reads the value block.
        /// The reply must be fully consumed.
        /// </summary>
        private object ReadProperty(BACnetProperty Property, DecodePropertyDelegate OnDecode)
        {
            if (Property == null)
                throw new ArgumentNullException("Property");

            BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.ReadProperty);

            // Object ID
            Property.Object.ID.Encode(Request, 0);

            // Property ID
            Property.ID.Encode(Request, 1);

            // Array index
            if (Property.ArrayIndex != null)
                Property.ArrayIndex.Encode(Request, 2);

            // The reply is read from the request once Send returns and is consumed in the same tag
            // order as the request.
            _DataLink.Send(Request, _Address);
            BACnetPDU Reply = Request.Reply;

            if (!BACnetValue.CheckContextTag(Reply, 0, true))
                throw new BACnetException("Expected object ID");

            UInt32 ObjectID = BACnetUnsigned.Decode(Reply);
            // A Device-type object is exempt from this check, so the device may answer with a
            // different device instance number and the read still succeeds.
            if (ObjectID != Property.Object.ID && Property.Object.ID.Type != BACnetObjectType.Device)
                throw new BACnetException("Object ID mismatch: expected {0}, got {1}", Property.Object.ID, ObjectID);

            if (!BACnetValue.CheckContextTag(Reply, 1, true))
                throw new BACnetException("Expected property ID");

            UInt32 PropertyID = BACnetUnsigned.Decode(Reply);
            if (PropertyID != Property.ID)
                throw new BACnetException("Property ID mismatch: expected {0}, got {1}", Property.ID, PropertyID);

            // The echoed index is only looked for when the request carried one.
            if (Property.ArrayIndex != null)
            {
                if (!BACnetValue.CheckContextTag(Reply, 2, true))
                    throw new BACnetException("Expected array index");

                UInt32 ArrayIndex = BACnetUnsigned.Decode(Reply);
                if (ArrayIndex != Property.ArrayIndex)
                    throw new BACnetException("Array index mismatch: expected {0}, got {1}", Property.ArrayIndex, ArrayIndex);
            }

            // The value block uses context tag 3: DecodeSingle then expects 0x3E/0x3F, or
            // 0x4E/0x4F around a property error.
            Object Result = OnDecode(Reply, 3);

            // Leftover bytes reject the whole read rather than returning a partly parsed value.
            if (Reply.Position != Reply.Length)
                throw new BACnetException("Unexpected data: {0} extra bytes", Reply.Length - Reply.Position);

            return Result;
        }

        private delegate BACnetValue DecodeDelegate(Stream Stream);

        /// <summary>
        /// Returns one value, a BACnetArray when the block holds several values, or a BACnetError
        /// when the device reported an error for the property.
        /// </summary>
        public BACnetValue ReadProperty(BACnetProperty Property)
        {
            return (BACnetValue)ReadProperty(Property, new DecodePropertyDelegate(DecodeSingle));
        }

        /// <summary>
        /// After the usual header checks, the rest of the reply is parsed as a
        /// ReadPropertyMultiple-style list with property tag base 2.
        /// </summary>
        public BACnetValueGroup ReadPropertyGroup(BACnetProperty Property)
        {
            return (BACnetValueGroup)ReadProperty(Property, new DecodePropertyDelegate(DecodeReadMultiple));
        }

        public void WriteProperty(BACnetProperty Property, BACnetValue Value, int? Priority = null)
        {
            if (Property == null)
                throw new ArgumentNullException("Property");

            if (Value == null)
                throw new ArgumentNullException("Value");

            // Array values are written through WritePropertyMultiple, where each element becomes
            // its own indexed write; Priority is not passed on in that case.
            if (Value is BACnetArray)
            {
                WriteMultiple(new BACnetValueGroup { { Property, Value } });
                return;
            }

            BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.WriteProperty);

            // Object ID
            Property.Object.ID.Encode(Request, 0);

            // Property ID
            Property.ID.Encode(Request, 1);

            // Array index
            if (Property.ArrayIndex != null)
                Property.ArrayIndex.Encode(Request, 2);

            // Property value
            Request.WriteByte(0x3E); // opening tag 3
            Value.Encode(Request);
            Request.WriteByte(0x3F); // closing tag 3

            // Priority
            if (Priority != null && (Priority < 1 || Priority > 16))
                throw new ArgumentOutOfRangeException("Priority", Priority, "Invalid priority");
            if (Priority != null)
                BACnetUnsigned.Encode(Request, 0x48, (UInt32)Priority.Value); // context tag 4

            // An out-of-range priority throws before this point, so nothing is sent; the write's
            // reply is not inspected here.
            _DataLink.Send(Request, _Address);
        }

        /// <summary>
        /// Reads a value block tagged with Context. One value is returned as itself, while two or
        /// more are collected into a BACnetArray. If the first decoded value is already a
        /// BACnetArray, later values are appended to it. The error form uses the next tag number.
        /// </summary>
        private static BACnetValue DecodeSingle(Stream Reply, Int32 Context, DecodeDelegate Decode)
        {
            BACnetValue Result = null;

            int Tag = Reply.ReadByte();
            // Context 3 gives opening 0x3E and closing 0x3F; the error block then uses 0x4E/0x4F.
            // Context 4, as used for RPM acks, gives 0x4E/0x4F and errors 0x5E/0x5F.
            int OpeningTag = (Context << 4) + 0x0E;
            int ClosingTag = (Context << 4) + 0x0F;

            if (Tag == OpeningTag)
            {
                while (true)
                {
                    BACnetValue Value = Decode(Reply);
                    if (Result == null)
                        Result = Value;
                    else if (Result is BACnetArray)
                        (Result as BACnetArray).Value.Add(Value);
                    else
                        Result = new BACnetArray(new List<BACnetValue> { Result, Value });

                    // Peeks one byte: the closing tag ends the block, anything else is stepped
                    // back over so Decode sees it; the stream must therefore be seekable.
                    if (Reply.ReadByte() == ClosingTag)
                        break;

                    Reply.Seek(-1, SeekOrigin.Current);
                }
            }
            else if (Tag == OpeningTag + 16) // Error
            {
                // BACnetError reads the error contents itself; the matching closing tag must
                // follow directly.
                Result = new BACnetError(Reply);
                if (Reply.ReadByte() != ClosingTag + 16)
                    throw new BACnetException("Missing property error close tag");
            }
            else
            {
                throw new BACnetException("Missing property value open tag");
            }

            return Result;
        }

        /// <summary>
        /// Default form using the generic value decoder for every element.
        /// </summary>
        private static BACnetValue DecodeSingle(Stream Reply, Int32 Context)
        {
            return DecodeSingle(Reply, Context, new DecodeDelegate(BACnetValue.Decode));
        }

        /// <summary>
        /// Context is ignored; replies are always parsed with property tag base 2 and values
        /// expected.
        /// </summary>
        private static BACnetValueGroup DecodeReadMultiple(Stream Reply, Int32 Context)
        {
            return DecodeMultiple(Reply, 2, true);
        }

        /// <summary>
        /// Parses object/property lists where PropertyTagBase shifts the tags. Base 2 (RPM ack)
        /// places the object at tag 0 inside 0x1E/0x1F, the property at tag 2, the index at 3, the
        /// value block at 4 and the priority at 5. Base 1 is a single object and property without
        /// list brackets. Base 0 puts the property at tag 0 and the index at 1. A property followed
        /// directly by 0x1F gets no index or value.
        /// </summary>
        public static BACnetValueGroup DecodeMultiple(Stream Reply, Int32 PropertyTagBase, Boolean ExpectValues)
        {
            BACnetValueGroup Values = new BACnetValueGroup();
            // With base 1 the list open tag is skipped, the property tag is required, and the
            // method returns after the first property, so no close tag is read.
            bool Once = (PropertyTagBase == 1);

            // Stops at end of data or when the next field is not an object ID in context tag 0, so
            // trailing data of another form is left unread.
            while (Reply.Position < Reply.Length && BACnetValue.CheckContextTag(Reply, 0, false))
            {
                BACnetObject Object = new BACnetObject(BACnetUnsigned.Decode(Reply));

                if (!Once && Reply.ReadByte() != 0x1E)
                    throw new BACnetException("Missing property list open tag");

                while (BACnetValue.CheckContextTag(Reply, PropertyTagBase, Once))
                {
                    BACnetProperty Property = new BACnetProperty(Object, BACnetUnsigned.Decode(Reply));
                    bool ClosingTag = false;
                    BACnetValue Value = null;

                    // Peek for the list close tag, then step back so the outer loop can consume
                    // it.
                    if (PropertyTagBase == 0)
                    {
                        ClosingTag = Reply.ReadByte() == 0x1F;
                        Reply.Seek(-1, SeekOrigin.Current);
                    }

                    if (!ClosingTag)
                    {
                        if (BACnetValue.CheckContextTag(Reply, PropertyTagBase + 1, false))
                            Property.ArrayIndex = BACnetUnsigned.Decode(Reply);

                        if (ExpectValues)
                        {
                            DecodeDelegate Decoder = new DecodeDelegate(BACnetValue.Decode);
                            // Prescale and Scale use their own decoders; every other property goes
                            // through the generic decoder.
                            if (Property.ID == (uint)BACnetPropertyID.PropPrescale)
                                Decoder = new DecodeDelegate(BACnetPrescale.Decode);
                            if (Property.ID == (uint)BACnetPropertyID.PropScale)
                                Decoder = new DecodeDelegate(BACnetScale.Decode);

                            // A property error comes back as a BACnetError value instead of
                            // throwing, so one failed property does not abort the group.
                            Value = DecodeSingle(Reply, PropertyTagBase + 2, Decoder);

                            if (BACnetValue.CheckContextTag(Reply, PropertyTagBase + 3, false))
                                Value.Priority = BACnetUnsigned.Decode(Reply);
                        }
                    }

                    // Value stays null when values are not expected or the property was followed
                    // by the close tag.
                    Values.Add(Property, Value);

                    if (Once)
                        return Values;
                }

                // Each object's property list must end with 0x1F before the next object ID.
                if (Reply.ReadByte() != 0x1F)
                    throw new BACnetException("Missing property list close tag");
            }

            return Values;
        }

        /// <summary>
        /// Properties are grouped into per-object blocks in enumeration order. A new block starts
        /// whenever the object ID compares unequal to the previous one. Example: A.x, A.y, B.z
        /// encode as: tag0 A, 0x1E, x, y, 0x1F, tag0 B, 0x1E, z, 0x1F.
        /// </summary>
        public BACnetValueGroup ReadMultiple(IEnumerable<BACnetProperty> Properties)
        {
            BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.ReadPropertyMultiple);

            BACnetObjectID PreviousObject = null;
            foreach (BACnetProperty Property in Properties)
            {
                if (Property.Object.ID != PreviousObject)
                {
                    if (PreviousObject != null)
                        Request.WriteByte(0x1F); // closing tag 1

                    Property.Object.ID.Encode(Request, 0);
                    PreviousObject = Property.Object.ID;

                    Request.WriteByte(0x1E); // opening tag 1
                }

                // Inside a block the property ID uses tag 0 and the array index tag 1. An empty
                // list sends a request with no service data.
                Property.ID.Encode(Request, 0);

                if (Property.ArrayIndex != null)
                    Property.ArrayIndex.Encode(Request, 1);
            }

            if (PreviousObject != null)
                Request.WriteByte(0x1F); // closing tag 1

            _DataLink.Send(Request, _Address);

            // The context argument is ignored by DecodeReadMultiple.
            return DecodeReadMultiple(Request.Reply, -1);
        }

        /// <summary>
        /// Writes one property entry: property ID tag 0, then the index in tag 1 (an explicit
        /// ArrayIndex wins over the property's own), then the value in tag 2. No priority is
        /// encoded.
        /// </summary>
        private void WriteMultipleValue(Stream Stream, BACnetProperty Property, UInt32? ArrayIndex, BACnetValue Value)
        {
            Property.ID.Encode(Stream, 0);

            if (ArrayIndex != null)
                BACnetUnsigned.Encode(Stream, 0x18, ArrayIndex.Value);
            else if (Property.ArrayIndex != null)
                Property.ArrayIndex.Encode(Stream, 1);

            Stream.WriteByte(0x2E); // opening tag 2
            Value.Encode(Stream);
            Stream.WriteByte(0x2F); // closing tag 2
        }

        /// <summary>
        /// Groups properties into per-object blocks exactly like ReadMultiple. Array values expand
        /// into one indexed entry per non-null element, and the write's reply is not inspected.
        /// </summary>
        public void WriteMultiple(BACnetValueGroup Values)
        {
            BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.WritePropertyMultiple);

            BACnetObjectID PreviousObject = null;
            foreach (KeyValuePair<BACnetProperty, BACnetValue> kvp in Values)
            {
                BACnetProperty Property = kvp.Key;
                BACnetValue Value = kvp.Value;

                if (Property.Object.ID != PreviousObject)
                {
                    if (PreviousObject != null)
                        Request.WriteByte(0x1F); // closing tag 1

                    Property.Object.ID.Encode(Request, 0);
                    PreviousObject = Property.Object.ID;

                    Request.WriteByte(0x1E); // opening tag 1
                }

                if (Value is BACnetArray)
                {
                    // Indexes start at the property's own ArrayIndex, or 1. Null items are skipped
                    // but still advance the index: start 3 with items [a, null, c] writes a at 3
                    // and c at 5.
                    UInt32? ArrayIndex = 1;
                    if (Property.ArrayIndex != null)
                        ArrayIndex = (UInt32)Property.ArrayIndex;

                    foreach (BACnetValue Item in ((BACnetArray)Value).Value)
                    {
                        if (Item != null)
                            WriteMultipleValue(Request, Property, ArrayIndex, Item);

                        ArrayIndex = (ArrayIndex == null ? (UInt32?)null : (ArrayIndex + 1));
                    }
                }
                else
                {
                    WriteMultipleValue(Request, Property, null, Value);
                }
            }

            if (PreviousObject != null)
                Request.WriteByte(0x1F); // closing tag 1

            _DataLink.Send(Request, _Address);
        }

        public Byte[] ConfirmedPrivateTransfer(params BACnetValue[] Values)
        {
            BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.ConfirmedPrivateTransfer);

            // Arguments are encoded with context tags 0, 1, 2… in the order given.
            int i = 0;
            foreach (BACnetValue Value in Values)
                Value.Encode(Request, i++);

            _DataLink.Send(Request, _Address);

            // The acknowledgement echoes the vendor ID and service number; its result block, when
            // it carries one, sits inside context tag 2.
            BACnetPDU Reply = Request.Reply;
            BACnetUnsigned.Decode(Reply);
            BACnetUnsigned.Decode(Reply);
            if (Reply.Position == Reply.Length)
                return null;
            if (Reply.ReadByte() != 0x2E)
                throw new BACnetException("Missing result block open tag");
            // The result is everything after 0x2E up to, but not including, the reply's last byte,
            // which must be 0x2F. For example, 6 bytes left after the open tag give a 5-byte
            // result.
            Byte[] Result = new Byte[Reply.Length - Reply.Position - 1];
            Reply.Read(Result, 0, Result.Length);
            if (Reply.ReadByte() != 0x2F)
                throw new BACnetException("Missing result block close tag");
            return Result;
        }

        /// <summary>
        /// Reads the file size, then fetches the file with stream-access AtomicFileRead in chunks
        /// of at most 400 bytes. Each reply must echo the requested start and return exactly the
        /// requested count. A size of 0 sends no reads and returns an empty array.
        /// </summary>
        public Byte[] ReadFile(BACnetObject File)
        {
            UInt32 FileLength = (UInt32)ReadProperty(new BACnetProperty(File, (uint)BACnetPropertyID.PropFileSize));

            UInt32 i = FileLength;
            MemoryStream Data = new MemoryStream();

            while (i > 0)
            {
                BACnetConfirmedRequest Request = new BACnetConfirmedRequest(BACnetPDU.ConfirmedService.AtomicFileRead);

                File.ID.Encode(Request);
                Request.WriteByte(0x0E); // opening tag 0
                // The start position is the byte count already read. A 1000-byte file is read as
                // (0,400), (400,400), (800,200).
                BACnetInteger Position = (BACnetInteger)(Int32)(FileLength - i);
                BACnetUnsigned Count = Math.Min(i, 400);
                i -= Count;
                Position.Encode(Request);
                Count.Encode(Request);
                Request.WriteByte(0x0F); // closing tag 0

                _DataLink.Send(Request, _Address);

                BACnetPDU Reply = Request.Reply;
                // The end-of-file flag is read and discarded; the loop ends by byte count alone.
                BACnetBoolean.Decode(Reply);
                if (Reply.ReadByte() != 0x0E)
                    throw new BACnetException("Missing stream open tag");

                if (BACnetInteger.Decode(Reply) != (int)Position)
                    throw new BACnetException("Unexpected stream start position");

                Byte[] RequestData = BACnetOctetString.Decode(Reply);
                if (RequestData.Length != (int)Count)
                    throw new BACnetException("Incomplete data return");

                if (Reply.ReadByte() != 0x0F)
                    throw new BACnetException("Missing stream open tag");

                Data.Write(RequestData, 0, (int)Count);
            }

            return Data.ToArray();
        }

        /// <summary>
        /// One I-Have answer; a field is null when the decoded value has a different type.
        /// </summary>
        public struct IHaveResult
        {
            public BACnetObjectID Device;
            public BACnetObjectID Object;
            public BACnetCharString Name;
        }

        /// <summary>
        /// Builds a Who-Is or Who-Has request whose optional low and high limits go in tags 0 and
        /// 1; either limit may be given alone.
        /// </summary>
        private BACnetUnconfirmedRequest Who(BACnetPDU.UnconfirmedService Service, BACnetUnsigned Minimum, BACnetUnsigned Maximum)
        {
            BACnetUnconfirmedRequest Request = new BACnetUnconfirmedRequest(Service);

            if (Minimum != null)
                Minimum.Encode(Request, 0);

            if (Maximum != null)
                Maximum.Encode(Request, 1);

            return Request;
        }

        /// <summary>
        /// Waits 250 ms and returns null, not an empty list, when no I-Have arrives. Object
        /// initializer assignments run in textual order, so each request's body is read as device,
        /// object, then name.
        /// </summary>
        private List<IHaveResult> WaitIHave()
        {
            List<BACnetUnconfirmedRequest> Requests = _DataLink.Wait(BACnetPDU.UnconfirmedService.IHave, TimeSpan.FromMilliseconds(250));
            List<IHaveResult> Result = null;

            foreach (BACnetUnconfirmedRequest Request in Requests)
            {
                if (Request.Service == BACnetPDU.UnconfirmedService.IHave)
                {
                    if (Result == null)
                        Result = new List<IHaveResult>();

                    Result.Add(new IHaveResult
                    {
                        Device = BACnetValue.Decode(Request) as BACnetObjectID,
                        Object = BACnetValue.Decode(Request) as BACnetObjectID,
                        Name = BACnetValue.Decode(Request) as BACnetCharString
                    });
                }
            }

            return Result;
        }

        public List<IHaveResult> WhoHas(BACnetCharString Name, BACnetUnsigned Minimum = null, BACnetUnsigned Maximum = null)
        {
            BACnetUnconfirmedRequest Request = Who(BACnetPDU.UnconfirmedService.WhoHas, Minimum, Maximum);

            // The name form of Who-Has uses context tag 3; the ID overload below uses tag 2.
            Name.Encode(Request, 3);

            _DataLink.Send(Request, 0xFF);

            return WaitIHave();
        }

        public List<IHaveResult> WhoHas(BACnetObjectID ID, BACnetUnsigned Minimum = null, BACnetUnsigned Maximum = null)
        {
            BACnetUnconfirmedRequest Request = Who(BACnetPDU.UnconfirmedService.WhoHas, Minimum, Maximum);

            ID.Encode(Request, 2);

            _DataLink.Send(Request, 0xFF);

            return WaitIHave();
        }

        /// <summary>
        /// Sends only; any I-Am replies are not collected here.
        /// </summary>
        public void WhoIs(BACnetUnsigned Minimum = null, BACnetUnsigned Maximum = null)
        {
            BACnetUnconfirmedRequest Request = Who(BACnetPDU.UnconfirmedService.WhoIs, Minimum, Maximum);

            _DataLink.Send(Request, 0xFF);
        }

        public void TimeSynchronization(BACnetDateTime CurrentTime = null)
        {
            BACnetUnconfirmedRequest Request = new BACnetUnconfirmedRequest(BACnetPDU.UnconfirmedService.TimeSynchronization);

            // Defaults to the local clock; date and time are encoded without context tags.
            if (CurrentTime == null)
                CurrentTime = new BACnetDateTime(DateTime.Now);

            CurrentTime.Date.Encode(Request);
            CurrentTime.Time.Encode(Request);

            _DataLink.Send(Request, 0xFF);
        }

        public enum Reliability
        {
            NoFaultDetected = 0,
            NoSensor = 1
        }
    }
}
