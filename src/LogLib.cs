/*
 * Writes each trace message to standard error as one line of level, sender and message.
 */
using System;

namespace LogLib
{
    public enum ETraceLevel
    {
        LogError
    }

    public static class LogManager
    {
        public static void OutputDebugString(ETraceLevel nLevel, object sender, string strMessage)
        {
            Console.Error.WriteLine("{0} {1}: {2}", nLevel, sender, strMessage);
        }
    }
}
