using System;

namespace Brinonix.Common
{
    /// <summary>
    /// Exception that has a textual message suitable for end-users of an application.
    /// </summary>
    public class UserException : Exception
    {
        /// <summary>
        /// Construct and format the error message to create a new instance of this class.
        /// </summary>
        /// <param name="FormatString">Message format.</param>
        /// <param name="Arguments">Format arguments to be placed in format string.</param>
        public UserException(string FormatString, params object[] Arguments)
            : base(string.Format(FormatString, Arguments))
        {
        }

        /// <summary>
        /// Construct and format the error message to create a new instance of this class.
        /// </summary>
        /// <param name="InnerException">Inner exception to propagate.</param>
        /// <param name="FormatString">Message format.</param>
        /// <param name="Arguments">Format arguments to be placed in format string.</param>
        public UserException(Exception InnerException, string FormatString, params object[] Arguments)
            : base(string.Format(FormatString, Arguments), InnerException)
        {
        }
    }

    public static class Common
    {
        /// <summary>
        /// Converts an enumeration value (presumably CamelCase) to a pretty string (with spaces at the CamelCase boundaries).
        /// </summary>
        /// <param name="Reason">Enumeration value to convert.</param>
        /// <returns>String version of the .NET enumeration value, with spaces at the boundaries.</returns>
        public static string ToPrettyString(this Enum Reason)
        {
            string Out = "";
            string Buffer = "";
            // The enum's name text is split at capitals and digits, with runs of capitals kept
            // together as acronyms.
            string Temp = Reason.ToString();
            foreach (char C in Temp)
                if (char.IsUpper(C) || char.IsNumber(C))
                {
                    // A space starts a new word only when a capital or digit run begins and there
                    // is text before it.
                    if (string.IsNullOrEmpty(Buffer) && Out.Length > 0)
                        Out += " ";
                    Buffer += C;
                }
                else
                {
                    int Last = Buffer.Length - 1;
                    // In a capital run followed by lower case, the last capital begins the next
                    // word. Example: "BACnetObject" becomes "BA Cnet Object".
                    if (Buffer.Length > 1)
                    {
                        Out += Buffer.Substring(0, Last);
                        Out += " ";
                    }
                    if (Buffer.Length > 0)
                        Out += Buffer[Last];
                    // The run ends once a lower-case letter is reached.
                    Buffer = "";
                    Out += C;
                }
            // A trailing capital or digit run has not yet been flushed, so it is appended here.
            // Example: "AnalogInput2" becomes "Analog Input 2".
            return Out + Buffer;
        }
    }
}
