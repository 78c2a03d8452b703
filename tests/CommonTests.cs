/*
 * Checks the global Log. A file target honours its threshold, writes a date header and open and
 * close lines, indents nested entries, and spreads multi-line messages and exception chains over
 * several lines. Misuse throws, and enum names become spaced words.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Brinonix.BACnet;
using Brinonix.Common;
using Xunit;

public class CommonTests
{
    [Fact]
    public void FileTargetGetsLinesAtItsThresholdWithIndentsAndExceptions()
    {
        MemoryStream Buffer = new MemoryStream();
        StreamWriter Writer = new StreamWriter(Buffer);
        Log.RegisterFileTarget(Writer, Log.Info);
        Log.LogMessage(Log.Debug, "not shown");
        Log.LogMessage(Log.Info, "Reading {0}", "meter");
        // OpenIndent adds one tab to the entries that follow it. The warning's first line gets two
        // tabs after its timestamp, and its continuation line gets three tabs and no timestamp.
        object Indent = Log.OpenIndent();
        Log.LogMessage(Log.Warning, "first\r\nsecond");
        Log.RestoreIndent(Indent);
        try
        {
            try
            {
                throw new InvalidOperationException("inner");
            }
            catch (Exception E)
            {
                throw new Exception("outer", E);
            }
        }
        catch (Exception E)
        {
            Log.LogException(E, "Read");
        }
        // Registering the same writer at Disabled closes the target, which writes the closing line
        // before the buffer is read.
        Log.RegisterFileTarget(Writer, Log.Disabled);
        string[] Lines = Encoding.UTF8.GetString(Buffer.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        // The Debug entry falls below the Info threshold and is never written, and an empty line
        // follows the two-line warning.
        Assert.Equal(DateTime.Now.ToLongDateString(), Lines[0]);
        Assert.EndsWith(": \tLog target opened", Lines[1]);
        Assert.EndsWith(": \tReading meter", Lines[2]);
        Assert.EndsWith(": \t\tfirst", Lines[3]);
        Assert.Equal("\t\t\tsecond", Lines[4]);
        Assert.Equal("", Lines[5]);
        Assert.EndsWith(": \tRead: outer", Lines[6]);
        Assert.Contains("at CommonTests.", Lines[7]);
        Assert.Single(Lines, Line => Line == "\t\tInner Exception 1: inner");
        Assert.DoesNotContain(Lines, Line => Line.Contains("not shown"));
        Assert.EndsWith(": \tLog target closed", Lines[Lines.Length - 3]);
    }

    [Fact]
    public void ThresholdAndIndentMisuseAreRefused()
    {
        // The call returns the Disabled threshold it was given.
        Assert.Equal(Log.Disabled, Log.RegisterFileTarget(new StreamWriter(new MemoryStream()), Log.Disabled));
        Assert.Throws<ArgumentNullException>(() => Log.RegisterTarget(null, (Context, Importance, Message) => { }, Log.Info));
        Assert.Throws<InvalidOperationException>(() => Log.CloseIndent());
        // Disabled serves as a threshold, and a message cannot be logged at that level.
        Assert.Throws<ArgumentOutOfRangeException>(() => Log.LogMultiple(Log.Disabled, "x"));
    }

    [Fact]
    public void PrettyStringsSplitWordsAndKeepAcronyms()
    {
        // Names split at each new capital, a run of capitals stays one acronym, and a trailing
        // digit becomes its own word.
        Assert.Equal("Char String Value", BACnetObjectType.CharStringValue.ToPrettyString());
        Assert.Equal("COV Subscription Failed", BACnetError.ErrorCode.COVSubscriptionFailed.ToPrettyString());
        Assert.Equal("APDU Too Long", BACnetAbort.AbortReason.APDUTooLong.ToPrettyString());
        Assert.Equal("Reset 1", (Tag.Reset1).ToPrettyString());
    }

    private enum Tag
    {
        Reset1
    }
}
