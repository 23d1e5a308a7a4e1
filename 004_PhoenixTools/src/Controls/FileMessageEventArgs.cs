/*
 * Event arguments carrying one text message, optionally built through string.Format from a format
 * and its arguments.
 */
using System;

namespace PhoenixTools.Controls;

public class FileMessageEventArgs : EventArgs
{  
    public string Message { get; private set; }

    public FileMessageEventArgs(string format, params object[] args) : this(string.Format(format, args)) {}

    public FileMessageEventArgs(string msg)
    {
        Message = msg;
    }
}
