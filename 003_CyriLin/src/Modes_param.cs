/// <summary>
/// Numbers the adjustable lighting parameters of each colour mode with implicit values, from hue at
/// 0 to rgbMono at 21.
/// </summary>
public enum Modes_param
{
    hue = 0,
    saturation,
    intensity,
    colorIntensity,
    temperature,
    greenMagenta,
    cctStrobe,
    hsiStrobe,
    red,
    green,
    blue,
    white,
    rgbColorIntensity,
    rgbTemperature,
    rgbGreenMagenta,
    rgbwStrobe,
    presetIntensity,
    presetStrobe,
    effectIntensity,
    effectPar1,
    effectPar2,
    rgbMono,
}
