// Stand-in for the streaming feedback server: serves the local pipe streaming_feedback and writes
// each 4-byte reason code it receives, one connection after another.
using System;
using System.IO.Pipes;

namespace FeedbackServer
{
    class Program
    {
        static void Main()
        {
            while (true)
            {
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream("streaming_feedback", PipeDirection.InOut))
                {
                    pipeServer.WaitForConnection();
                    byte[] bytes = new byte[4];
                    int read = 0;
                    int count;
                    while (read < bytes.Length && (count = pipeServer.Read(bytes, read, bytes.Length - read)) > 0)
                    {
                        read += count;
                    }
                    if (read == bytes.Length)
                    {
                        Console.WriteLine("Feedback reason: " + BitConverter.ToUInt32(bytes, 0));
                    }
                }
            }
        }
    }
}
