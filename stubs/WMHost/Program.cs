// Stand-in for WMSync's controlling host (the workspace manager agent), which is not rebuilt here.
// It sends one request to a running WMSync through the program's own ClientSidePipe and prints the
// reply's XML: WMHost.exe <pipe guid> <message type> <request xml file>
using System;
using System.IO;
using System.Text;
using System.Threading;
using ELROVAN.IO.Pipes;
using VelviTro.WMSync;
using VelviTro.WMSync.WMIntegration.Messages.Base;

namespace WMHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: WMHost.exe <pipe guid> <message type> <request xml file>");
                return 1;
            }

            // The program's own logging and exception sinks (no message boxes), set going before
            // ClientSidePipe's callbacks first trace.
            ExceptionsAndLoggingSettings.Setup("WMHost", true);
            byte[] reply = null;
            var replied = new ManualResetEvent(false);
            var pipe = new ClientSidePipe();
            pipe.PipeMessageReceived += (sender, e) => { reply = e.Message; replied.Set(); };
            if (!pipe.Start(new Guid(args[0])))
            {
                Console.Error.WriteLine("No WMSync listens on pipe " + args[0]);
                return 2;
            }

            pipe.SendMessage(Frame(int.Parse(args[1]), File.ReadAllText(args[2])));
            bool answered = replied.WaitOne(TimeSpan.FromMinutes(10));
            // WMSync closes its end after the reply, and the pipe's read loop then closes the pipe.
            // Stopping first would close it under that read, which then fails on a pool thread
            // while the runtime shuts down.
            if (answered)
                SpinWait.SpinUntil(() => !pipe.IsConnected, 10000);
            pipe.Stop();
            if (!answered)
            {
                Console.Error.WriteLine("No reply");
                return 3;
            }

            var input = new MemoryStream(reply);
            MessageHeader.FromStream(input);
            var reader = new BinaryReader(input, Encoding.Unicode);
            reader.ReadByte();
            Console.WriteLine(reader.ReadString());
            return 0;
        }

        /// <summary>
        /// The header (0xFC, the message type as int32, 0xFD), then 0xFE, the XML as a length-prefixed
        /// UTF-16 string, and 0xFF.
        /// </summary>
        static byte[] Frame(int messageType, string xml)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output, Encoding.Unicode);
            writer.Write((byte)0xFC);
            writer.Write(messageType);
            writer.Write((byte)0xFD);
            writer.Write((byte)0xFE);
            writer.Write(xml);
            writer.Write((byte)0xFF);
            writer.Flush();
            return output.ToArray();
        }
    }
}
