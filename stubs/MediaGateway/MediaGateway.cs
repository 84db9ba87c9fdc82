// Stand-in for the media gateway server, which is not rebuilt here. It listens on 127.0.0.1 and
// answers each request line of a control session with that request's sequence id, command,
// subcommand and data, and RES_SUCCESS.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public static class MediaGateway
{
    public static void Main(string[] args)
    {
        Listen(int.Parse(args[0]));
        Console.WriteLine("Media gateway stand-in listening on 127.0.0.1:{0}", args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts answering on the port (0 takes a free one) and returns the listener.
    /// </summary>
    public static TcpListener Listen(int nPort)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
        return listener;
    }

    private static void Serve(TcpClient client)
    {
        using (client)
        {
            StreamReader reader = new StreamReader(client.GetStream());
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            string strLine;
            while ((strLine = reader.ReadLine()) != null)
            {
                JObject jRequest = JObject.Parse(strLine);
                JObject jReply = new JObject();
                foreach (string strName in new[] { "m_nSeqID", "m_nCommand", "m_nSubCommand", "m_strData" })
                {
                    jReply[strName] = jRequest[strName];
                }
                jReply["m_nResCode"] = "RES_SUCCESS";
                writer.WriteLine(jReply.ToString(Newtonsoft.Json.Formatting.None));
            }
        }
    }
}
