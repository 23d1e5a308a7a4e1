/*
 * Event data that names the failed port and the kind of error, both fixed at construction.
 */
using System;

namespace ZenvoVo.IO
{
    public class IOErrorEventArgs : EventArgs
    {
        public IOErrorEventArgs(string portName, IOErrorTypes type)
        {
            PortName = portName;
            ErrorType = type;
        }

        public string PortName { get; }
        public IOErrorTypes ErrorType { get; }
    }
}
