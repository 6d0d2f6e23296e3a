// Stand-in for Wizcorp.Utils.Logger (logging plug-in): log lines go to standard error when
// UnityEngine.Debug.Verbose is on; errors always.
using System;

namespace Wizcorp.Utils.Logger
{
    public static class Logger
    {
        public static void Log(object message)
        {
            if (UnityEngine.Debug.Verbose) Console.Error.WriteLine(message);
        }
    }
}
