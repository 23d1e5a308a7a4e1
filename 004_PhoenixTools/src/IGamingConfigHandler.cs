using ZenvoVo.Core;

namespace PhoenixTools;

/// <summary>
/// A screen that writes its part of the configuration into a .phg file when the whole configuration
/// is saved.
/// </summary>
public interface IGamingConfigHandler
{
    /// <summary>
    /// Loads the .phg file at <paramref name="path"/>, sets this screen's values in it and writes it
    /// back.
    /// </summary>
    ReturnCode SaveCurrentConfig(string path);
}
