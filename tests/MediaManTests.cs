/*
 * Exercises MediaMan and ControlSession over loopback TCP. MediaGateway.Listen answers each
 * request line with its sequence id, command, subcommand and data plus RES_SUCCESS. One listener
 * on a free port serves every test, and each test creates, connects and releases its own MediaMan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonLib;
using CommonLib.IManager;
using DllMediaMan;
using Xunit;

public class MediaManTests
{
    /// <summary>
    /// Port 0 lets the system choose a free port, which PortOf reads back from the started
    /// listener.
    /// </summary>
    private static readonly ushort m_nPort = PortOf(MediaGateway.Listen(0));

    private class SystemInput : IManInput
    {
        /// <summary>
        /// A settable ManType lets a test offer inputs of a type other than SYSTEM.
        /// </summary>
        public MAN_TYPE ManType { get; set; }
        public IManInputSink Sink { get; set; }
    }

    private static ushort PortOf(TcpListener listener)
    {
        return (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
    }

    [Fact]
    public void ConnectAndDisconnect()
    {
        MediaMan mediaMan = new MediaMan(ResObj => { }, "127.0.0.1", m_nPort);
        Assert.Equal((int)RES_CODE.RES_SUCCESS, mediaMan.Connect("127.0.0.1", m_nPort));
        Assert.True(mediaMan.IsConnected());
        mediaMan.Disconnect();
        Assert.False(mediaMan.IsConnected());

        // Starting and then stopping a listener leaves a port with nothing listening, so this
        // Connect must fail within 5 seconds and leave IsConnected false.
        TcpListener closed = MediaGateway.Listen(0);
        closed.Stop();
        Stopwatch stopwatch = Stopwatch.StartNew();
        mediaMan.Connect("127.0.0.1", PortOf(closed));
        Assert.True(stopwatch.ElapsedMilliseconds < 5000);
        Assert.False(mediaMan.IsConnected());
        mediaMan.Release();
    }

    [Fact]
    public void BlockingRequestGetsItsReplyBeforeReturning()
    {
        RequestObj received = null;
        MediaMan mediaMan = new MediaMan(ResObj => received = ResObj, "127.0.0.1", m_nPort);
        mediaMan.Connect("127.0.0.1", m_nPort);
        // m_nResCode starts as RES_FAIL so the assertion below shows the reply overwrote it.
        RequestObj ReqObj = new RequestObj { m_nCommand = REQ_TYPE.CONFIG, m_nResCode = RES_CODE.RES_FAIL, m_strData = "hdd-list" };

        mediaMan.Request(ref ReqObj);

        // Same rather than Equal: the callback must get the caller's own object, already filled
        // from the reply when Request returns.
        Assert.Same(ReqObj, received);
        Assert.Equal(RES_CODE.RES_SUCCESS, ReqObj.m_nResCode);
        Assert.Equal("hdd-list", ReqObj.m_strData);
        mediaMan.Release();
    }

    [Fact]
    public void NonBlockingRequestReplyStillReachesTheCallback()
    {
        ManualResetEventSlim replied = new ManualResetEventSlim();
        MediaMan mediaMan = new MediaMan(ResObj => replied.Set(), "127.0.0.1", m_nPort);
        mediaMan.Connect("127.0.0.1", m_nPort);
        RequestObj ReqObj = new RequestObj { m_nCommand = REQ_TYPE.PLAYBACK_EXPORT, m_nParam = 1 };

        mediaMan.Request(ref ReqObj);

        // Request may return before the reply arrives, so the test waits up to 5 seconds for the
        // callback to set the event.
        Assert.True(replied.Wait(5000));
        mediaMan.Release();
    }

    [Fact]
    public void SystemInputSendsRequestsThroughItsSink()
    {
        RequestObj received = null;
        MediaMan mediaMan = new MediaMan(ResObj => received = ResObj, "127.0.0.1", m_nPort);
        mediaMan.Connect("127.0.0.1", m_nPort);
        SystemInput input = new SystemInput { ManType = MAN_TYPE.SYSTEM };
        Assert.Equal((int)RES_CODE.RES_SUCCESS, mediaMan.AcceptInput(input));
        RequestObj ReqObj = new RequestObj { m_nCommand = REQ_TYPE.FWUPDATE_RX };

        input.Sink.Request(ref ReqObj);

        Assert.Same(ReqObj, received);
        // A second input whose ManType is IT_SYSTEM is expected to be refused with RES_FAIL.
        Assert.Equal((int)RES_CODE.RES_FAIL, mediaMan.AcceptInput(new SystemInput { ManType = MAN_TYPE.IT_SYSTEM }));
        mediaMan.Release();
    }

    [Fact]
    public void EventsAndMediaReachTheirCallbacksAndUnmatchedRepliesAreDropped()
    {
        // A bare listener lets the test write raw lines instead of echoed replies.
        TcpListener gateway = new TcpListener(IPAddress.Loopback, 0);
        gateway.Start();
        List<string> lstReceived = new List<string>();
        bool bClosed = false;
        ControlSession session = new ControlSession(STREAM_TYPE.HEAD, Guid.Empty, Guid.Empty,
            ResObj => { lstReceived.Add("response"); return (int)RES_CODE.RES_SUCCESS; },
            EvtObj => { lstReceived.Add("event " + EvtObj.m_strData); return (int)RES_CODE.RES_SUCCESS; },
            MedObj => { lstReceived.Add("media " + MedObj.m_strData); return (int)RES_CODE.RES_SUCCESS; });
        // The 100 ms sleep before setting bClosed makes the assertion after Dispose show that
        // Dispose waited for the closed handler.
        session.SetSessionEvent((nErrCode, s) => { }, s => { Thread.Sleep(100); bClosed = true; });
        session.Connect("127.0.0.1", PortOf(gateway));
        StreamWriter writer = new StreamWriter(gateway.AcceptTcpClient().GetStream()) { AutoFlush = true };

        // A reply with sequence id 7 matching no pending request, then an event, then a media
        // object; only the last two may reach callbacks, in this order.
        writer.Write("{\"m_nSeqID\":7}\n{\"Type\":\"EventObj\",\"m_strData\":\"motion\"}\n{\"Type\":\"MediaObj\",\"m_strData\":\"frame\"}\n");
        // On timeout this simply continues, and the Equal assertion below reports what arrived.
        SpinWait.SpinUntil(() => lstReceived.Count == 2, 5000);
        session.Dispose();

        Assert.True(bClosed);
        Assert.Equal(new[] { "event motion", "media frame" }, lstReceived);
        Assert.False(session.IsConnected);
    }
}
