/*
 * Links two pseudo-terminals through socat so serial code can be tested without hardware. Tests
 * open the program end through OpenProgramEnd, while the meter end is opened here and, by default,
 * answered by a ModbusMeter on a background thread. Dispose closes the meter end, stops socat and
 * removes the folder holding both links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Meter;

/// <summary>
/// A pseudo-terminal pair made by socat: the program's end, and the meter's end, served by the
/// meter stand-in unless a test answers there itself.
/// </summary>
public class PtyPair : IDisposable
{
    public readonly string ProgramEnd;
    public readonly SerialPort MeterPort;
    public readonly ModbusMeter Meter;
    /// <summary>
    /// A random folder under the temp path keeps the links of separate pairs apart.
    /// </summary>
    private readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly Process Socat;

    public PtyPair(bool WithMeter = true)
    {
        Directory.CreateDirectory(Folder);
        ProgramEnd = Path.Combine(Folder, "port");
        string MeterEnd = Path.Combine(Folder, "meter");
        Socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", ProgramEnd, MeterEnd)) { UseShellExecute = false });
        // socat creates the links asynchronously, so this polls up to 100 times at 50 ms, about 5
        // seconds, then carries on either way; a missing link would then fail in Open.
        for (int i = 0; i < 100 && !(File.Exists(ProgramEnd) && File.Exists(MeterEnd)); i++)
            Thread.Sleep(50);
        MeterPort = new SerialPort(MeterEnd, 9600);
        MeterPort.Open();
        if (WithMeter)
        {
            Meter = new ModbusMeter(MeterPort);
            // IsBackground keeps the serving thread from holding the test process open; it is not
            // joined in Dispose.
            new Thread(Meter.Serve) { IsBackground = true }.Start();
        }
    }

    public SerialPort OpenProgramEnd()
    {
        SerialPort Port = new SerialPort(ProgramEnd, 9600);
        Port.Open();
        return Port;
    }

    public void Dispose()
    {
        MeterPort.Close();
        Socat.Kill();
        Socat.WaitForExit();
        Directory.Delete(Folder, true);
    }
}
