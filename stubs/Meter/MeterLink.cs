// Stand-in for the meter on its BACnet MS/TP link: a BACnetDataLink that answers as the meter
// would, from a table of property values that writes change. It parses each confirmed request
// with the library's own BACnetPDU.Parse, and every request with its decoders. It is not the
// meter's firmware.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brinonix.BACnet;
using MeterObjects;

namespace Meter
{
    public class MeterLink : BACnetDataLink
    {
        public const uint Broadcast = 0xFF;
        public const uint DeviceInstance = 3417;
        public const uint LocalDate = 56;
        public const uint LocalTime = 57;
        public const uint StateText = 110;

        /// <summary>
        /// The largest APDU that an MS/TP link carries; a longer answer is aborted.
        /// </summary>
        private const int MaxAPDU = 480;
        private const uint WildcardInstance = 0x3FFFFF;

        public readonly uint MacAddress;
        public readonly BACnetObject Device = new BACnetObject(BACnetObjectType.Device, DeviceInstance);
        public readonly BACnetObject Group = new BACnetObject(BACnetObjectType.Group, 1);
        public readonly BACnetObject File = new BACnetObject(BACnetObjectType.File, 1);

        private Dictionary<uint, Dictionary<uint, BACnetValue>> Objects = new Dictionary<uint, Dictionary<uint, BACnetValue>>();
        private List<BACnetProperty> GroupMembers = new List<BACnetProperty>();
        private byte[] FileData = new byte[1000];
        private TimeSpan ClockOffset = TimeSpan.Zero;
        private List<BACnetUnconfirmedRequest> Answers = new List<BACnetUnconfirmedRequest>();

        public MeterLink(uint MacAddress)
        {
            this.MacAddress = MacAddress;

            AnalogInputs Inputs = new AnalogInputs();
            MultiStateValues States = new MultiStateValues();
            Accumulators Accumulators = new Accumulators();
            BinaryValues Binaries = new BinaryValues();

            Add(Device, "Meter B3000417",
                BACnetProperty.ModelName, new BACnetCharString("PM3"),
                BACnetProperty.FirmwareRevision, new BACnetCharString("2.14"),
                BACnetProperty.SerialNumber, new BACnetCharString("B3000417"),
                BACnetProperty.Location, new BACnetCharString("Main switchboard"),
                BACnetProperty.VendorID, new BACnetUnsigned(BACnetDevice.VendorID),
                BACnetProperty.VendorName, new BACnetCharString("Brinonix Sensors"));
            Add(Inputs.Phase[0].RmsVoltage.Continuous, "Phase 1 RMS voltage",
                BACnetProperty.PresentValue, new BACnetFloat(230.4f),
                BACnetProperty.Units, new BACnetEnumerated((uint)BACnetUnits.Volts),
                BACnetProperty.Reliability, new BACnetEnumerated((uint)BACnetDevice.Reliability.NoFaultDetected));
            Add(Inputs.Phase[0].RmsCurrent.Continuous, "Phase 1 RMS current",
                BACnetProperty.PresentValue, new BACnetFloat(12.5f),
                BACnetProperty.Units, new BACnetEnumerated((uint)BACnetUnits.Amps),
                BACnetProperty.Reliability, new BACnetEnumerated((uint)BACnetDevice.Reliability.NoSensor));
            List<BACnetValue> Texts = new List<BACnetValue>();
            foreach (MultiStateValues.SystemSensorTechValue Tech in Enum.GetValues(typeof(MultiStateValues.SystemSensorTechValue)))
                Texts.Add(new BACnetCharString(MultiStateValues.SystemSensorTechString(Tech)));
            Add(States.SystemCurrentSensorTechnology, "System current sensor technology",
                BACnetProperty.PresentValue, new BACnetUnsigned((uint)MultiStateValues.SystemSensorTechValue.CT),
                StateText, new BACnetArray(Texts));
            Add(Accumulators.PulseInput1, "Pulse input 1",
                BACnetProperty.PresentValue, new BACnetUnsigned(1523),
                (uint)BACnetPropertyID.PropPrescale, new BACnetPrescale(1, 10),
                (uint)BACnetPropertyID.PropScale, new BACnetScale(0.5f));
            Add(Binaries.IdentifyMeter, "Identify meter",
                BACnetProperty.PresentValue, new BACnetEnumerated(0));
            Add(Group, "Phase 1 readings");
            GroupMembers.Add(Inputs.Phase[0].RmsVoltage.Continuous.GetPropertyReference(BACnetProperty.PresentValue));
            GroupMembers.Add(Inputs.Phase[0].RmsCurrent.Continuous.GetPropertyReference(BACnetProperty.PresentValue));
            GroupMembers.Add(Accumulators.PulseInput1.GetPropertyReference(BACnetProperty.PresentValue));
            for (int i = 0; i < FileData.Length; i++)
                FileData[i] = (byte)(i * 7);
            Add(File, "Event log", (uint)BACnetPropertyID.PropFileSize, new BACnetUnsigned((uint)FileData.Length));
        }

        private void Add(BACnetObject Object, string Name, params object[] Properties)
        {
            Dictionary<uint, BACnetValue> Values = new Dictionary<uint, BACnetValue>();
            Values[BACnetProperty.ObjectName] = new BACnetCharString(Name);
            for (int i = 0; i < Properties.Length; i += 2)
                Values[(uint)Properties[i]] = (BACnetValue)Properties[i + 1];
            Objects[Object.ID.Value] = Values;
        }

        /// <summary>
        /// A refusal that the meter answers with an Error PDU.
        /// </summary>
        private class ErrorReply : Exception
        {
            public BACnetError.ErrorClass Class;
            public BACnetError.ErrorCode Code;

            public ErrorReply(BACnetError.ErrorClass Class, BACnetError.ErrorCode Code)
            {
                this.Class = Class;
                this.Code = Code;
            }

            public void Encode(Stream Body)
            {
                new BACnetEnumerated((uint)Class).Encode(Body);
                new BACnetEnumerated((uint)Code).Encode(Body);
            }
        }

        private class RejectReply : Exception
        {
            public BACnetReject.RejectReason Reason;

            public RejectReply(BACnetReject.RejectReason Reason)
            {
                this.Reason = Reason;
            }
        }

        /// <summary>
        /// The reply is built inside Send, so a confirmed request returns with its Reply already
        /// set, and a request to another MAC address throws at once; on a real MS/TP link an
        /// unanswered request would go unanswered until its timeout ran out.
        /// </summary>
        public override void Send(BACnetPDU PDU, uint DestAddress)
        {
            // An unconfirmed request may hold no parameters (a Who-Is without limits), which is
            // too short for BACnetPDU.Parse: its parameters follow the two-byte header and service.
            if (PDU is BACnetUnconfirmedRequest)
            {
                if (DestAddress == MacAddress || DestAddress == Broadcast)
                    Receive(((BACnetUnconfirmedRequest)PDU).Service, new MemoryStream(PDU.ToArray(), 4, (int)PDU.Length - 4));
                return;
            }
            BACnetPDU Request = BACnetPDU.Parse(PDU.ToArray());
            if (DestAddress != MacAddress)
                throw new BACnetException("No reply from MAC address {0}", DestAddress);

            BACnetPDU Reply = BACnetPDU.Parse(Answer((BACnetConfirmedRequest)Request));
            ((BACnetConfirmedRequest)PDU).Reply = Reply;
            if (Reply is BACnetErrorPDU)
                throw new BACnetException("{0}", Reply);
        }

        /// <summary>
        /// The meter answers during Send, so its answers are all in: nothing is waited for.
        /// </summary>
        public override List<BACnetUnconfirmedRequest> Wait(BACnetPDU.UnconfirmedService Type, TimeSpan Timeout)
        {
            // Timeout is ignored here: the queued answers of this type are handed over and removed
            // at once, whereas a real link would collect answers until the timeout ended.
            lock (Answers)
            {
                List<BACnetUnconfirmedRequest> Result = Answers.FindAll(Answer => Answer.Service == Type);
                Answers.RemoveAll(Answer => Answer.Service == Type);
                return Result;
            }
        }

        /// <summary>
        /// The whole reply to a confirmed request, network header included.
        /// </summary>
        private byte[] Answer(BACnetConfirmedRequest Request)
        {
            MemoryStream Body = new MemoryStream();
            BACnetPDU.PDUType Type = BACnetPDU.PDUType.ComplexAck;
            try
            {
                switch (Request.Service)
                {
                    case BACnetPDU.ConfirmedService.ReadProperty:
                        ReadProperty(Request, Body);
                        break;
                    case BACnetPDU.ConfirmedService.ReadPropertyMultiple:
                        ReadPropertyMultiple(Request, Body);
                        break;
                    case BACnetPDU.ConfirmedService.WriteProperty:
                        WriteProperty(Request);
                        Type = BACnetPDU.PDUType.SimpleAck;
                        break;
                    case BACnetPDU.ConfirmedService.WritePropertyMultiple:
                        Type = BACnetPDU.PDUType.SimpleAck;
                        WritePropertyMultiple(Request, Body);
                        break;
                    case BACnetPDU.ConfirmedService.AtomicFileRead:
                        AtomicFileRead(Request, Body);
                        break;
                    case BACnetPDU.ConfirmedService.ConfirmedPrivateTransfer:
                        PrivateTransfer(Request, Body);
                        break;
                    default:
                        throw new RejectReply(BACnetReject.RejectReason.UnrecognizedService);
                }
                if (Request.Position != Request.Length)
                    throw new RejectReply(BACnetReject.RejectReason.TooManyArguments);
            }
            catch (ErrorReply Error)
            {
                // A WritePropertyMultiple error has already written the property that failed.
                MemoryStream Detail = Body;
                Body = new MemoryStream();
                if (Request.Service == BACnetPDU.ConfirmedService.WritePropertyMultiple)
                    Body.WriteByte(0x0E);
                Error.Encode(Body);
                if (Request.Service == BACnetPDU.ConfirmedService.WritePropertyMultiple)
                {
                    Body.WriteByte(0x0F);
                    Detail.WriteTo(Body);
                }
                Type = BACnetPDU.PDUType.Error;
            }
            catch (Exception Refused) when (Refused is RejectReply || Refused is BACnetException)
            {
                RejectReply Reject = Refused as RejectReply;
                return new byte[] { 0x01, 0x00, 0x60, Request.InvokeID, (byte)(Reject != null ? Reject.Reason : BACnetReject.RejectReason.InvalidTag) };
            }

            if (3 + Body.Length > MaxAPDU)
                return new byte[] { 0x01, 0x00, 0x71, Request.InvokeID, (byte)BACnetAbort.AbortReason.SegmentationNotSupported };
            MemoryStream Reply = new MemoryStream();
            Reply.Write(new byte[] { 0x01, 0x00, (byte)((int)Type << 4), Request.InvokeID, (byte)Request.Service }, 0, 5);
            Body.WriteTo(Reply);
            return Reply.ToArray();
        }

        /// <summary>
        /// Whether a value with this context tag comes next: an opening or closing tag does not
        /// count, nor does the end of the request.
        /// </summary>
        private static bool NextIs(Stream Request, int Tag)
        {
            if (Request.Position == Request.Length)
                return false;
            int Next = Request.ReadByte();
            Request.Seek(-1, SeekOrigin.Current);
            return (Next & 0xF8) == ((Tag << 4) | 0x08) && (Next & 0x07) < 6;
        }

        private static uint ReadContext(Stream Request, int Tag)
        {
            if (!NextIs(Request, Tag))
                throw new RejectReply(BACnetReject.RejectReason.MissingRequiredParameter);
            return BACnetUnsigned.Decode(Request);
        }

        private static uint? ReadOptional(Stream Request, int Tag)
        {
            if (NextIs(Request, Tag))
                return BACnetUnsigned.Decode(Request);
            return null;
        }

        private static void Expect(Stream Request, int Tag)
        {
            if (Request.ReadByte() != Tag)
                throw new RejectReply(BACnetReject.RejectReason.InvalidTag);
        }

        private Dictionary<uint, BACnetValue> Find(uint ObjectID)
        {
            if (ObjectID == new BACnetObjectID(BACnetObjectType.Device, WildcardInstance).Value)
                ObjectID = Device.ID.Value;
            Dictionary<uint, BACnetValue> Values;
            if (!Objects.TryGetValue(ObjectID, out Values))
                throw new ErrorReply(BACnetError.ErrorClass.Object, BACnetError.ErrorCode.UnknownObject);
            return Values;
        }

        /// <summary>
        /// A property's value, or the element at Index of an array (0 gives the count).
        /// </summary>
        private BACnetValue Lookup(uint ObjectID, uint PropertyID, uint? Index)
        {
            Dictionary<uint, BACnetValue> Values = Find(ObjectID);
            BACnetValue Value;
            DateTime Now = DateTime.Now + ClockOffset;
            bool OfDevice = Values == Objects[Device.ID.Value];
            if (OfDevice && PropertyID == BACnetProperty.ObjectList)
                Value = new BACnetArray(Objects.Keys.Select(ID => (BACnetValue)new BACnetObjectID(ID)).ToList());
            else if (OfDevice && PropertyID == LocalDate)
                Value = new BACnetDate(Now);
            else if (OfDevice && PropertyID == LocalTime)
                Value = new BACnetTime(Now);
            else if (!Values.TryGetValue(PropertyID, out Value))
                throw new ErrorReply(BACnetError.ErrorClass.Property, BACnetError.ErrorCode.UnknownProperty);
            if (Index == null)
                return Value;
            BACnetArray Array = Value as BACnetArray;
            if (Array == null)
                throw new ErrorReply(BACnetError.ErrorClass.Property, BACnetError.ErrorCode.PropertIsNotAnArray);
            if (Index == 0)
                return new BACnetUnsigned((uint)Array.Value.Count);
            if (Index > Array.Value.Count)
                throw new ErrorReply(BACnetError.ErrorClass.Property, BACnetError.ErrorCode.InvalidArrayIndex);
            return Array.Value[(int)Index - 1];
        }

        private void Store(uint ObjectID, uint PropertyID, uint? Index, BACnetValue Value)
        {
            BACnetValue Old = Lookup(ObjectID, PropertyID, Index);
            if (PropertyID == BACnetProperty.ObjectList || PropertyID == LocalDate || PropertyID == LocalTime || Index == 0)
                throw new ErrorReply(BACnetError.ErrorClass.Property, BACnetError.ErrorCode.WriteAccessDenied);
            if (Old.Type != Value.Type)
                throw new ErrorReply(BACnetError.ErrorClass.Property, BACnetError.ErrorCode.InvalidDatatype);
            if (Index == null)
                Find(ObjectID)[PropertyID] = Value;
            else
                ((BACnetArray)Find(ObjectID)[PropertyID]).Value[(int)Index - 1] = Value;
        }

        private static void EncodeValue(Stream Body, BACnetValue Value)
        {
            foreach (BACnetValue Item in Value)
                Item.Encode(Body);
        }

        private void ReadProperty(BACnetConfirmedRequest Request, Stream Body)
        {
            uint ObjectID = ReadContext(Request, 0);
            uint PropertyID = ReadContext(Request, 1);
            uint? Index = ReadOptional(Request, 2);
            bool GroupValue = ObjectID == Group.ID.Value && PropertyID == BACnetProperty.PresentValue && Index == null;
            BACnetValue Value = GroupValue ? null : Lookup(ObjectID, PropertyID, Index);

            new BACnetObjectID(ObjectID).Encode(Body, 0);
            new BACnetUnsigned(PropertyID).Encode(Body, 1);
            if (Index != null)
                new BACnetUnsigned(Index.Value).Encode(Body, 2);
            if (GroupValue)
            {
                // A group's present value is its members' values, in the read-multiple form.
                foreach (BACnetProperty Member in GroupMembers)
                {
                    Member.Object.ID.Encode(Body, 0);
                    Body.WriteByte(0x1E);
                    ReadResult(Body, Member.Object.ID.Value, Member.ID.Value, null);
                    Body.WriteByte(0x1F);
                }
                return;
            }
            Body.WriteByte(0x3E);
            EncodeValue(Body, Value);
            Body.WriteByte(0x3F);
        }

        /// <summary>
        /// One property's entry of a ReadAccessResult: its value in tag 4, or its error in tag 5.
        /// </summary>
        private void ReadResult(Stream Body, uint ObjectID, uint PropertyID, uint? Index)
        {
            new BACnetUnsigned(PropertyID).Encode(Body, 2);
            if (Index != null)
                new BACnetUnsigned(Index.Value).Encode(Body, 3);
            try
            {
                BACnetValue Value = Lookup(ObjectID, PropertyID, Index);
                Body.WriteByte(0x4E);
                EncodeValue(Body, Value);
                Body.WriteByte(0x4F);
            }
            catch (ErrorReply Error)
            {
                Body.WriteByte(0x5E);
                Error.Encode(Body);
                Body.WriteByte(0x5F);
            }
        }

        private void ReadPropertyMultiple(BACnetConfirmedRequest Request, Stream Body)
        {
            while (Request.Position < Request.Length)
            {
                uint ObjectID = ReadContext(Request, 0);
                new BACnetObjectID(ObjectID).Encode(Body, 0);
                Expect(Request, 0x1E);
                Body.WriteByte(0x1E);
                while (NextIs(Request, 0))
                {
                    uint PropertyID = BACnetUnsigned.Decode(Request);
                    ReadResult(Body, ObjectID, PropertyID, ReadOptional(Request, 1));
                }
                Expect(Request, 0x1F);
                Body.WriteByte(0x1F);
            }
        }

        private void WriteProperty(BACnetConfirmedRequest Request)
        {
            uint ObjectID = ReadContext(Request, 0);
            uint PropertyID = ReadContext(Request, 1);
            uint? Index = ReadOptional(Request, 2);
            Expect(Request, 0x3E);
            BACnetValue Value = BACnetValue.Decode(Request);
            Expect(Request, 0x3F);
            if (Request.Position < Request.Length)
            {
                // The priority is only range-checked and Store overwrites the value itself,
                // whereas in BACnet a write to a commandable property goes into its 16-slot
                // priority array and the highest-priority slot in use gives the present value.
                uint Priority = ReadContext(Request, 4);
                if (Priority < 1 || Priority > 16)
                    throw new RejectReply(BACnetReject.RejectReason.ParameterOutOfRange);
            }
            Store(ObjectID, PropertyID, Index, Value);
        }

        /// <summary>
        /// Writes each property in turn; the first that fails names itself in Detail and stops
        /// the rest.
        /// </summary>
        private void WritePropertyMultiple(BACnetConfirmedRequest Request, Stream Detail)
        {
            while (Request.Position < Request.Length)
            {
                uint ObjectID = ReadContext(Request, 0);
                Expect(Request, 0x1E);
                while (NextIs(Request, 0))
                {
                    uint PropertyID = BACnetUnsigned.Decode(Request);
                    uint? Index = ReadOptional(Request, 1);
                    Expect(Request, 0x2E);
                    BACnetValue Value = BACnetValue.Decode(Request);
                    Expect(Request, 0x2F);
                    ReadOptional(Request, 3);
                    try
                    {
                        Store(ObjectID, PropertyID, Index, Value);
                    }
                    catch (ErrorReply)
                    {
                        Detail.WriteByte(0x1E);
                        new BACnetObjectID(ObjectID).Encode(Detail, 0);
                        new BACnetUnsigned(PropertyID).Encode(Detail, 1);
                        if (Index != null)
                            new BACnetUnsigned(Index.Value).Encode(Detail, 2);
                        Detail.WriteByte(0x1F);
                        throw;
                    }
                }
                Expect(Request, 0x1F);
            }
        }

        private void AtomicFileRead(BACnetConfirmedRequest Request, Stream Body)
        {
            BACnetObjectID FileID = BACnetValue.Decode(Request) as BACnetObjectID;
            Expect(Request, 0x0E);
            int Start = BACnetInteger.Decode(Request);
            uint Count = BACnetUnsigned.Decode(Request);
            Expect(Request, 0x0F);
            if (FileID == null || FileID.Value != File.ID.Value)
                throw new ErrorReply(BACnetError.ErrorClass.Object, BACnetError.ErrorCode.UnknownObject);
            if (Start < 0 || Start > FileData.Length)
                throw new ErrorReply(BACnetError.ErrorClass.Services, BACnetError.ErrorCode.InvalidFileStart);

            int Length = (int)Math.Min(Count, (uint)(FileData.Length - Start));
            byte[] Data = new byte[Length];
            Array.Copy(FileData, Start, Data, 0, Length);
            new BACnetBoolean(Start + Length == FileData.Length).Encode(Body);
            Body.WriteByte(0x0E);
            new BACnetInteger(Start).Encode(Body);
            new BACnetOctetString(Data).Encode(Body);
            Body.WriteByte(0x0F);
        }

        /// <summary>
        /// The meter's one private service (0 for this vendor): its model name and serial number.
        /// </summary>
        private void PrivateTransfer(BACnetConfirmedRequest Request, Stream Body)
        {
            uint Vendor = ReadContext(Request, 0);
            uint Service = ReadContext(Request, 1);
            // Service 0 takes no parameters: any that come are passed over.
            Request.Seek(0, SeekOrigin.End);
            if (Vendor != BACnetDevice.VendorID || Service != 0)
                throw new ErrorReply(BACnetError.ErrorClass.Services, BACnetError.ErrorCode.OptionalFuntionalityNotSupported);

            new BACnetUnsigned(Vendor).Encode(Body, 0);
            new BACnetUnsigned(Service).Encode(Body, 1);
            Body.WriteByte(0x2E);
            Lookup(Device.ID.Value, BACnetProperty.ModelName, null).Encode(Body);
            Lookup(Device.ID.Value, BACnetProperty.SerialNumber, null).Encode(Body);
            Body.WriteByte(0x2F);
        }

        /// <summary>
        /// Who-Is and Who-Has are answered when the device instance is inside their limits;
        /// Time-Synchronization sets the clock.
        /// </summary>
        private void Receive(BACnetPDU.UnconfirmedService Service, Stream Request)
        {
            uint? Low = ReadOptional(Request, 0);
            uint? High = ReadOptional(Request, 1);
            bool Inside = (Low == null || Low <= DeviceInstance) && (High == null || DeviceInstance <= High);
            MemoryStream Answer = new MemoryStream();
            switch (Service)
            {
                case BACnetPDU.UnconfirmedService.WhoIs:
                    if (!Inside)
                        return;
                    Device.ID.Encode(Answer);
                    new BACnetUnsigned(MaxAPDU).Encode(Answer);
                    new BACnetEnumerated(3).Encode(Answer); // no segmentation
                    new BACnetUnsigned(BACnetDevice.VendorID).Encode(Answer);
                    Queue(BACnetPDU.UnconfirmedService.IAm, Answer);
                    break;
                case BACnetPDU.UnconfirmedService.WhoHas:
                    uint? ObjectID = ReadOptional(Request, 2);
                    string Name = (ObjectID == null) ? BACnetCharString.Decode(Request) : null;
                    foreach (KeyValuePair<uint, Dictionary<uint, BACnetValue>> Object in Objects)
                    {
                        string ObjectName = Object.Value[BACnetProperty.ObjectName];
                        if (Inside && (Object.Key == ObjectID || ObjectName == Name))
                        {
                            Answer = new MemoryStream();
                            Device.ID.Encode(Answer);
                            new BACnetObjectID(Object.Key).Encode(Answer);
                            new BACnetCharString(ObjectName).Encode(Answer);
                            Queue(BACnetPDU.UnconfirmedService.IHave, Answer);
                        }
                    }
                    break;
                case BACnetPDU.UnconfirmedService.TimeSynchronization:
                    BACnetDate Date = BACnetDate.Decode(Request);
                    BACnetTime Time = BACnetTime.Decode(Request);
                    ClockOffset = Date.Value + Time.Value.TimeOfDay - DateTime.Now;
                    break;
            }
        }

        private void Queue(BACnetPDU.UnconfirmedService Service, MemoryStream Values)
        {
            MemoryStream PDU = new MemoryStream();
            PDU.Write(new byte[] { 0x01, 0x00, 0x10, (byte)Service }, 0, 4);
            Values.WriteTo(PDU);
            lock (Answers)
                Answers.Add((BACnetUnconfirmedRequest)BACnetPDU.Parse(PDU.ToArray()));
        }
    }
}
