using System;
using CommonLib;
using CommonLib.IManager;
using DllMediaMan;

/// <summary>
/// Does the terminal system manager's part: hands MediaMan a system input, connects, and sends each
/// line of standard input ("COMMAND DATA") as a blocking request through the sink joined to the input.
/// </summary>
class Program
{
    class SystemInput : IManInput
    {
        public MAN_TYPE ManType
        {
            get { return MAN_TYPE.SYSTEM; }
        }
        public IManInputSink Sink { get; set; }
    }

    static int Main(string[] args)
    {
        string strAddress = args[0];
        ushort nPort = ushort.Parse(args[1]);

        MediaMan mediaMan = new MediaMan(ResObj => Console.WriteLine("reply {0} {1} {2} {3}", ResObj.m_nSeqID, ResObj.m_nCommand, ResObj.m_nResCode, ResObj.m_strData), strAddress, nPort);
        SystemInput input = new SystemInput();
        mediaMan.AcceptInput(input);
        mediaMan.Connect(strAddress, nPort);
        if (!mediaMan.IsConnected())
        {
            Console.WriteLine("Not connected to {0}:{1}", strAddress, nPort);
            mediaMan.Release();
            return 1;
        }
        Console.WriteLine("Connected to {0}:{1}", strAddress, nPort);

        string strLine;
        while ((strLine = Console.ReadLine()) != null)
        {
            string[] arrPart = strLine.Split(' ', 2);
            if (!Enum.TryParse(arrPart[0], out REQ_TYPE nCommand))
            {
                Console.WriteLine("Unknown command {0}", arrPart[0]);
                continue;
            }
            RequestObj ReqObj = new RequestObj { m_nCommand = nCommand, m_strData = arrPart.Length > 1 ? arrPart[1] : "" };
            input.Sink.Request(ref ReqObj);
        }

        mediaMan.Disconnect();
        mediaMan.Release();
        return 0;
    }
}
