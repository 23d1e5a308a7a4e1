namespace ZenvoVo.Imaging;

/// <summary>
/// How a logo is reduced to the printer's black and white dots.
/// </summary>
public enum DitherAlgorithms
{
    /// <summary>Each pixel darker than the level becomes black.</summary>
    Threshold = 0,

    /// <summary>Floyd-Steinberg error diffusion around the level, which keeps shades as dot patterns.</summary>
    FloydSteinberg = 1
}
