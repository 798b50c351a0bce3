using System.Collections.Generic;

namespace visio_win.Sources.Datas;

/// <summary>
/// Urls du portail et de MS Visio (setting VisioUrl, en JSON)
/// </summary>
public class GetUrlResult
{
    public List<UrlEntry>? Urls { get; set; }
}

/// <summary>
/// Une url nommée par son type (voir <see cref="UrlTypeExtensions.ToValue"/>)
/// </summary>
public class UrlEntry
{
    public string? Name { get; set; }
    public string? Link { get; set; }
}
