/*
 * Routes log lines to any number of registered targets, each keyed by a context object such as a
 * text box or StreamWriter and holding its own importance threshold. LogMessage, LogException and
 * LogMultiple filter by threshold and pass lines to InternalLog. InternalLog adds a date header
 * when the day changes, prefixes the time and indent tabs, and collapses repeated blank lines
 * before calling the target's delegate. The Targets dictionary is the lock for all shared state,
 * including the indent. Text box output is moved onto the UI thread, and write failures are
 * counted in LoggingExceptions instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace Brinonix.Common
{
	public class Log
	{
		/// <summary>
		/// Ordered by severity: a target receives a message when its importance is at or above the
		/// target's threshold, and None is never a valid message level.
		/// </summary>
		public enum Importance
		{
			None = 0,
			Debug = 1,
			Info = 2,
			Success = 3,
			Warning = 4,
			ErrorInfo = 5,
			Error = 6
		}

		public const Importance Disabled	= Importance.None;
		public const Importance Debug		= Importance.Debug;
		public const Importance Info		= Importance.Info;
		public const Importance Success		= Importance.Success;
		public const Importance Warning		= Importance.Warning;
		public const Importance Error		= Importance.Error;

		/// <summary>
		/// Used for housekeeping lines such as date headers and open/close notices, which
		/// InternalLog sends straight to the delegate without a threshold check.
		/// </summary>
		private const Importance MaxImportance = (Importance)int.MaxValue;

		/// <summary>
		/// LastLineDate starts at year 1, so the first line always triggers a date header, and
		/// LastLineBlank starts true, so no blank separator comes before that header.
		/// </summary>
		private class LogTarget
		{
			public LogDelegate Delegate;
			public Importance Threshold;
			public int MaxLines;
			public DateTime LastLineDate;
			public bool LastLineBlank;

			public LogTarget(LogDelegate Delegate, Importance Threshold)
			{
				if (Delegate == null)
				{
					throw new ArgumentNullException("Delegate");
				}
				if (Threshold == Importance.None)
				{
					throw new ArgumentOutOfRangeException("Threshold", "Threshold must be \"Debug\" or higher");
				}
				this.LastLineDate = new DateTime(1, 1, 1);
				this.LastLineBlank = true;
				this.Delegate = Delegate;
				this.Threshold = Threshold;
			}
		}

		public delegate void LogDelegate(object Context, Importance Importance, string Message);
		private static Dictionary<object, LogTarget> Targets = new Dictionary<object, LogTarget>();
		/// <summary>
		/// Incremented by the writer delegates whenever writing a line throws.
		/// </summary>
		private static int LoggingExceptions = 0;

		/// <summary>
		/// A reference type, so OpenIndent can hand out the previous object as a token that
		/// RestoreIndent puts back.
		/// </summary>
		private class LogIndent
		{
			public int Depth;
			public LogIndent(int Depth)
			{
				if (Depth < 0)
				{
					throw new ArgumentOutOfRangeException("Depth", "Indent depth must not be negative");
				}
				this.Depth = Depth;
			}
		}

		/// <summary>
		/// Threshold None removes an existing target after writing a closing line and a blank line,
		/// and does nothing for an unknown context. Otherwise it adds or updates the target.
		/// Returns the previous threshold, or None if the context was not registered.
		/// </summary>
		public static Importance RegisterTarget(object Context, LogDelegate Delegate, Importance Threshold)
		{
			if (Context == null)
			{
				throw new ArgumentNullException("Context");
			}

			Importance PreviousThreshold;

			lock (Targets)
			{
				PreviousThreshold = Importance.None;
				if (Targets.ContainsKey(Context))
				{
					PreviousThreshold = Targets[Context].Threshold;
					if (Threshold != Importance.None)
					{
						Targets[Context].Delegate = Delegate;
						Targets[Context].Threshold = Threshold;
						if (Threshold != PreviousThreshold)
						{
							// Logged at Debug and sent directly to this target, bypassing the
							// threshold check.
							InternalLog(Context, Targets[Context], DateTime.Now, Importance.Debug, "Log threshold set to " + Threshold.ToString());
						}
					}
					else
					{
						InternalLog(Context, Targets[Context], DateTime.Now, MaxImportance, "Log target closed", "");
						Targets.Remove(Context);
					}
				}
				else if (Threshold != Importance.None)
				{
					Targets[Context] = new LogTarget(Delegate, Threshold);
					InternalLog(Context, Targets[Context], DateTime.Now, MaxImportance, "Log target opened");
				}
			}

			return PreviousThreshold;
		}

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);
		private const int WM_SETREDRAW = 11;
		private static LogDelegate TextBoxDelegate = new LogDelegate(LogToRichText);
		private static LogDelegate FileDelegate = new LogDelegate(LogToFile);

		/// <summary>
		/// MaxLines of zero or less turns truncation off. The box is truncated at once in case it
		/// already holds more than MaxLines lines. The nested lock is fine because Monitor locks
		/// are reentrant.
		/// </summary>
		public static Importance RegisterTextTarget(TextBoxBase Target, Importance Threshold, int MaxLines = -1)
		{
			Importance PreviousThreshold = RegisterTarget(Target, TextBoxDelegate, Threshold);
			lock (Targets)
			{
				if (Targets.ContainsKey(Target))
				{
					Targets[Target].MaxLines = MaxLines;
				}
				TruncateTextBox(Target);
			}
			return PreviousThreshold;
		}

		public static Importance RegisterFileTarget(StreamWriter Writer, Importance Threshold)
		{
			return RegisterTarget(Writer, FileDelegate, Threshold);
		}

		private static LogIndent CurrentIndent = new LogIndent(0);

		public static object OpenIndent()
		{
			LogIndent OldIndent;
			lock (Targets)
			{
				OldIndent = CurrentIndent;
				CurrentIndent = new LogIndent(OldIndent.Depth + 1);
			}
			return OldIndent;
		}

		/// <summary>
		/// Decrements the current indent object in place rather than swapping objects, and throws
		/// when the depth is already zero.
		/// </summary>
		public static void CloseIndent()
		{
			lock (Targets)
			{
				if (CurrentIndent.Depth > 0)
				{
					CurrentIndent.Depth--;
				}
				else
				{
					throw new InvalidOperationException("No open indents");
				}
			}
		}

		/// <summary>
		/// The token must be a value returned by OpenIndent; any other object type fails the cast.
		/// </summary>
		public static void RestoreIndent(object Indent)
		{
			lock (Targets)
			{
				CurrentIndent = (LogIndent)Indent;
			}
		}

		/// <summary>
		/// Depth 0 gives the long time, then ": ", then one tab; each indent level adds one more
		/// tab.
		/// </summary>
		private static string FormatPrefix(DateTime Now, int IndentDepth = 0)
		{
			return Now.ToLongTimeString() + ": " + new string('\t', IndentDepth + 1);
		}

		public static void LogMessage(Importance Importance, string Format, params object[] Args)
		{
			LogMultiple(Importance, string.Format(Format, Args));
		}

		/// <summary>
		/// Zero or less disables keeping exceptions; otherwise the queue keeps only the most recent
		/// MaxSavedExceptions.
		/// </summary>
		public static int MaxSavedExceptions
		{
			get;
			set;
		}

		private static Queue<Exception> SavedExceptions = new Queue<Exception>();

		/// <summary>
		/// Walks the InnerException chain, adding a blank line, the message and the stack trace for
		/// each. Only the first blank line and the top message are logged at Error; the rest go at
		/// ErrorInfo. Example with one inner exception: seven lines, two at Error and five at
		/// ErrorInfo.
		/// </summary>
		public static void LogException(Exception E, string Prefix = null)
		{
			if (MaxSavedExceptions > 0)
			{
				lock (SavedExceptions)
				{
					SavedExceptions.Enqueue(E);
					while (SavedExceptions.Count > MaxSavedExceptions)
						SavedExceptions.Dequeue();
				}
			}
			List<string> Lines = new List<string>();
			int Level = 0;
			while (E != null)
			{
				Lines.Add("");
				if (Prefix != null && Prefix.Trim().Length > 0)
				{
					Lines.Add(string.Format("{0}: {1}", Prefix, E.Message));
				}
				else
				{
					Lines.Add(E.Message);
				}
				Lines.Add(E.StackTrace);
				E = E.InnerException;
				Level++;
				Prefix = "Inner Exception " + Level;
			}
			Lines.Add("");
			// Only a single line exists when E is null, so nothing is logged.
			if (Lines.Count >= 2)
			{
				LogMultiple(Importance.Error, Lines.GetRange(0, 2).ToArray());
				LogMultiple(Importance.ErrorInfo, Lines.GetRange(2, Lines.Count - 2).ToArray());
			}
		}

		public static void LogMultiple(Importance Importance, params string[] Lines)
		{
			if (Importance == Importance.None)
			{
				throw new ArgumentOutOfRangeException("Importance", "Importance must be \"Debug\" or higher");
			}

			lock (Targets)
			{
				// One timestamp is taken for all targets, so every target shows the same time for
				// this call.
				DateTime Now = DateTime.Now;
				foreach (KeyValuePair<object, LogTarget> Entry in Targets)
				{
					if (Importance >= Entry.Value.Threshold)
					{
						InternalLog(Entry.Key, Entry.Value, Now, Importance, Lines);
					}
				}
			}
		}

		/// <summary>
		/// Callers hold the Targets lock.
		/// </summary>
		private static void InternalLog(object Context, LogTarget Target, DateTime Now, Importance Importance, params string[] Lines)
		{
			// On a new day, a blank separator is written if needed, then the long date.
			// LastLineBlank is then set true, so a blank line directly after the header is
			// dropped.
			if (Target.LastLineDate != Now.Date)
			{
				if (!Target.LastLineBlank)
				{
					Target.Delegate(Context, MaxImportance, "");
				}
				Target.LastLineDate = Now.Date;
				Target.LastLineBlank = true;
				Target.Delegate(Context, MaxImportance, Now.ToLongDateString());
			}
			string Prefix = FormatPrefix(Now, CurrentIndent.Depth);
			foreach (string Subline in Lines)
			{
				// Embedded newlines become separate lines, and carriage returns are stripped.
				foreach (string Line in Subline.Split('\n'))
				{
					string TrimLine = Line.Replace("\r", "");
					if (TrimLine != null && TrimLine.Trim().Length > 0)
					{
						TrimLine = Prefix + TrimLine;
						Target.LastLineBlank = false;
						// Only the first non-blank line gets the timestamp. Later lines get
						// depth+2 tabs so they sit under the message text. At depth 1 the first
						// line is "time: \t\tA" and the next is "\t\t\tB".
						Prefix = new string('\t', CurrentIndent.Depth + 2);
					}
					else
					{
						if (Target.LastLineBlank)
						{
							// Collapses runs of blank lines into one.
							continue;
						}
						Target.LastLineBlank = true;
					}
					Target.Delegate(Context, Importance, TrimLine);
				}
			}
		}

		/// <summary>
		/// Info, MaxImportance and any other unlisted level fall through to black.
		/// </summary>
		private static void SetRichTextColor(RichTextBox Target, Importance Importance)
		{
			Color NewColor = Color.Black;
			switch (Importance)
			{
			case Importance.Debug:
				NewColor = Color.Gray;
				break;
			case Importance.Success:
				NewColor = Color.Green;
				break;
			case Importance.Warning:
				NewColor = Color.Goldenrod;
				break;
			case Importance.ErrorInfo:
				NewColor = Color.LightCoral;
				break;
			case Importance.Error:
				NewColor = Color.Red;
				break;
			}
			Target.SelectionColor = NewColor;
		}

		private static int TruncateTextBox(TextBoxBase Target)
		{
			//Now truncate
			int MaxLines = -1;
			lock (Targets)
			{
				if (Targets.ContainsKey(Target))
				{
					MaxLines = Targets[Target].MaxLines;
				}
			}

			int Excess = Target.Lines.Length - MaxLines;
			if (MaxLines <= 0 || Excess <= 0)
			{
				return 0;
			}
			int LastChar = Target.GetFirstCharIndexFromLine(Excess + MaxLines / 10);
			Target.SelectionStart = 0;
			Target.SelectionLength = LastChar;
			Target.SelectedText = "";
			return LastChar;
		}

		/// <summary>
		/// When called off the UI thread, it reposts itself through BeginInvoke and returns, so the
		/// line is written later on the UI thread.
		/// </summary>
		private static void LogToRichText(object Context, Importance Importance, string Line)
		{
			TextBoxBase Target = (TextBoxBase)Context;
			if (Target.InvokeRequired)
			{
				Target.BeginInvoke(TextBoxDelegate, Context, Importance, Line);
				return;
			}
			try
			{
				//Disable repainting.
				SendMessage(Target.Handle, WM_SETREDRAW, 0, 0);

				//If we're currently focused on the end of the text, we'll want to move it along when we're done
				bool Following = (Target.SelectionStart == Target.Text.Length);

				// The user's selection is saved so it can be restored once the text shifts.
				int TargetPos = Target.SelectionStart;
				int TargetLength = Target.SelectionLength;

				//Wipe the textbox if it's not multiline (for the status strip)
				if (!Target.Multiline)
				{
					Target.Clear();
				}
				//Otherwise, move to the end of the textbox while setting formatting.
				else if (!Following)
				{
					Target.SelectionStart = Target.Text.Length;
				}

				if (Target is RichTextBox)
				{
					SetRichTextColor((RichTextBox)Target, Importance);
				}
				if (Target.Multiline)
				{
					Line += Environment.NewLine;
					Target.AppendText(Line);

					// The saved start moves back by the characters truncation removed.
					TargetPos -= TruncateTextBox(Target);
					if (Following)
					{
						Target.SelectionStart = Target.Text.Length;
						Target.ScrollToCaret();
					}
					else
					{
						// Example: a selection at 10 with length 20, after 15 characters are
						// removed, becomes position 0 with length 15.
						if (TargetPos < 0)
						{
							TargetLength += TargetPos;
							TargetPos = 0;
							if (TargetLength < 0)
							{
								TargetLength = 0;
							}
						}
						Target.SelectionStart = TargetPos;
						Target.SelectionLength = TargetLength;
					}
				}
				else
				{
					// The box was already cleared above, so a blank line leaves it empty.
					if (Line.Trim().Length > 0)
					{
						Target.Text = Line;
						Target.SelectionStart = 0;
						Target.SelectionLength = 0;
					}
				}
			}
			catch
			{
				LoggingExceptions++;
			}
			finally
			{
				//Allow painting.
				SendMessage(Target.Handle, WM_SETREDRAW, 1, 0);
				Target.Refresh();
			}
		}

		/// <summary>
		/// Flushes after every line, so the file holds each message as soon as it is logged.
		/// </summary>
		private static void LogToFile(object Context, Importance Importance, string Line)
		{
			try
			{
				StreamWriter File = (StreamWriter)Context;
				File.WriteLine(Line);
				File.Flush();
			}
			catch
			{
				LoggingExceptions++;
			}
		}
	}
}
