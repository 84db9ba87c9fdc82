/*
 * Checks RequestQueue matching and expiry: PopRequest needs both the sequence id and the command
 * to match, and a search that finds nothing still drops expired tokens it passes.
 */
using CommonLib;
using DllMediaMan;
using Xunit;

public class RequestQueueTests
{
    [Fact]
    public void PopRequestMatchesBothKeysAndDropsExpiredTokensItScansPast()
    {
        RequestQueue queue = new RequestQueue();
        uint tNow = Win32API.GetTickCount();
        ReqToken Push(uint nSeqID, REQ_TYPE nCommand, ushort nSubCommand, int nAgeSec)
        {
            ReqToken token = new ReqToken { m_nSeqID = nSeqID, m_nCommand = nCommand, m_ReqObj = new RequestObj { m_nSubCommand = nSubCommand } };
            // Backdates the registration tick by nAgeSec seconds in wrapping uint arithmetic, as
            // GetTickCount wraps; -1 puts the tick one second ahead of now.
            token.m_tRegTick = (uint)(tNow - nAgeSec * 1000L);
            queue.PushRequest(token);
            return token;
        }

        ReqToken fresh = Push(1, REQ_TYPE.CONFIG, 0, 0);
        // A token matching only one of the two keys is not returned.
        Assert.Null(queue.PopRequest(1, REQ_TYPE.PLAYBACK_EXPORT));
        Assert.Null(queue.PopRequest(2, REQ_TYPE.CONFIG));
        Assert.Same(fresh, queue.PopRequest(1, REQ_TYPE.CONFIG));

        Push(10, REQ_TYPE.PLAYBACK_DOWNLOAD, 0, 200);
        Push(11, REQ_TYPE.PLAYBACK_DOWNLOAD, 0, 601);
        Push(12, REQ_TYPE.CONFIG, 0, 601);
        Push(13, REQ_TYPE.CONFIG, 0, 2401);
        Push(14, REQ_TYPE.FWUPDATE_RX, 0, 141);
        Push(19, REQ_TYPE.FWUPDATE_RX, 0, -1);
        Push(15, REQ_TYPE.FWUPDATE_RX, (ushort)FWUPDATE_RX_TYPE.SET_REQUEST_UPGRADE, 200);
        Push(16, REQ_TYPE.FWUPDATE_RX, (ushort)FWUPDATE_RX_TYPE.SET_NOTIFY_UPGRADE_STATE, 200);
        Push(17, REQ_TYPE.FWUPDATE_RX, (ushort)FWUPDATE_RX_TYPE.SET_REQUEST_UPLOAD, 200);
        Push(18, REQ_TYPE.FWUPDATE_RX, (ushort)FWUPDATE_RX_TYPE.SET_REQUEST_UPLOAD, 601);

        // No token has sequence id 0, so the search passes all ten tokens and is expected to leave
        // exactly five.
        Assert.Null(queue.PopRequest(0, REQ_TYPE.CONFIG));
        Assert.Equal(5, queue.Count);
    }
}
