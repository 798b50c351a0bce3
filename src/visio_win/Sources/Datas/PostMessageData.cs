namespace visio_win.Sources.Datas;

/// <summary>
/// Données renvoyées à la page web (AppsActionResult) après un click sur une notification toast
/// </summary>
public class PostMessageData
{
    public int UserId { get; set; }
    public string? NotifyType { get; set; }
    public string? Action { get; set; }
    public string? Url { get; set; }
}
