/*
 * Names I/O failure kinds: read or write timeouts, already open, general exceptions.
 */
namespace ZenvoVo.IO;

public enum IOErrorTypes
{
    WriteTimeout,
    ReadTimeout,
    AlreadyOpen,
    IOException,
}
