using Newtonsoft.Json;
using LogLib;
using CommonLib;
using CommonLib.IManager;
using NetworkLib;

namespace DllMediaMan
{
    delegate void DeleOnConnected(int nErrCode, BaseSession session);
    delegate void DeleOnDisConnected(BaseSession session);


    /// <summary>
    /// Values are distinct bits, apart from CONTROL and LIVE, so they can be OR-ed into a mask.
    /// </summary>
    enum SESSION_TYPE : ushort
    {
        CONTROL = 1,
        LIVE = 2,
        PLAYBACK = 4,
        BACKUP = 16,
        LIVE_MULTICAST = 32,
        LIVE_MULTICAST2 = 64
    }

    /// <summary>
    /// Session lifecycle states in order, starting at zero.
    /// </summary>
    enum SESSION_STAT
    {        
        STAT_INIT = 0,
        STAT_CONNECTING,
        STAT_CONNECTED,
        STAT_DISCONNECTING,
        STAT_DISCONNECTED
    }
    
}
