/*
 * Decodes an error class and an error code from a stream. When a context is given, the pair must
 * be framed by open and close bytes. Errors can be read but not written, because Encode throws.
 * BACnetWriteMultipleError builds on the framed form and reads more fields after it.
 */
using System;
using System.IO;
using Brinonix.Common;

namespace Brinonix.BACnet
{
    public class BACnetError : BACnetValue
    {
        /// <summary>
        /// Declaration order fixes the numbers 0 to 7 that the decoded class is cast onto.
        /// </summary>
        public enum ErrorClass
        {
            Device,
            Object,
            Property,
            Resource,
            Security,
            Services,
            VT,
            Communication
        }

        /// <summary>
        /// The numbers are explicit and leave gaps. A decoded code that isn't listed still casts
        /// and keeps its number.
        /// </summary>
        public enum ErrorCode
        {
            Other = 0,
            ConfigurationInProgress = 2,
            DeviceBusy = 3,
            DynamicCreationNotSupported = 4,
            FileAccessDenied = 5,
            InconsistentParameters = 7,
            InconsistentSelectionCriteria = 8,
            InvalidDatatype = 9,
            InvalidAccessMethod = 10,
            InvalidFileStart = 11,
            InvalidParameterDataType = 13,
            InvalidTimeStamp = 14,
            MissingRequiredParameter = 16,
            NoObjectsOfSpecifiedType = 17,
            NoSpaceForObject = 18,
            NoSpaceToAddListElement = 19,
            NoSpaceToWriteProperty = 20,
            NoVTSessionsAvailable = 21,
            PropertyIsNotAList = 22,
            ObjectDeletionNotPermitted = 23,
            ObjectIdentifierAlreadyExists = 24,
            OperationalProblem = 25,
            PasswordFailure = 26,
            ReadAccessDenied = 27,
            RequestDenied = 29,
            Timeout = 30,
            UnknownObject = 31,
            UnknownProperty = 32,
            UnknownVTClass = 34,
            UnknownVTSession = 35,
            UnsupportedObjectType = 36,
            ValueOutOfRange = 37,
            VTSessionAlreadyClosed = 38,
            VTSessionTerminationFailure = 39,
            WriteAccessDenied = 40,
            CharsetNotSupported = 41,
            InvalidArrayIndex = 42,
            COVSubscriptionFailed = 43,
            NotCOVProperty = 44,
            OptionalFuntionalityNotSupported = 45,
            InvalidConfigurationData = 46,
            DataTypeNotSupported = 47,
            DuplicateName = 48,
            DuplicateObjectID = 49,
            PropertIsNotAnArray = 50,
            InvalidTag = 57,
            ParameterOutOfRange = 80,
            InternalError = 131
        }

        private ErrorClass _Class;
        private ErrorCode _Code;

        public ErrorClass Class { get { return _Class; } }
        public ErrorCode Code { get { return _Code; } }

        /// <summary>
        /// Leaves Class and Code at their zero defaults, Device and Other.
        /// </summary>
        protected BACnetError()
            : base(ApplicationType.Error, null)
        {
        }

        /// <summary>
        /// Only whether Context has a value matters; the number itself is never read.
        /// BACnetErrorPDU passes none for plain errors, and BACnetWriteMultipleError passes 1.
        /// </summary>
        public BACnetError(Stream Stream, int? Context = null)
            : base(ApplicationType.Error, null)
        {
            if (Context.HasValue)
            {
                // The framing byte is consumed here, so the stream must sit exactly on it. Any
                // other byte throws.
                if (Stream.ReadByte() != 0x0E)
                    throw new BACnetException("Missing error open tag");
            }
            // The casts turn the decoded value into the enum with no range check.
            _Class = (ErrorClass)BACnetUnsigned.Decode(Stream);
            _Code = (ErrorCode)BACnetUnsigned.Decode(Stream);
            if (Context.HasValue)
            {
                // This is checked right after the code, so no other data may sit inside the frame.
                if (Stream.ReadByte() != 0x0F)
                    throw new BACnetException("Missing error close tag");
            }
        }

        public override void Encode(Stream Stream, int? ContextTag)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            return string.Format("{0} Error: {1}", Class, Code.ToPrettyString());
        }
    }
}
