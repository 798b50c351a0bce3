namespace visio_win.Sources.Datas;

/// <summary>
/// Message JSON posté par le portail : {"user":{"id":1},"data":{...}}
/// </summary>
public class MessageDatasV2
{
    public MessageUser? user;
    public MessageData? data;
}

/// <summary>
/// Utilisateur destinataire du message
/// </summary>
public class MessageUser
{
    public int id;
}

/// <summary>
/// Contenu de la notification demandée par le portail
/// </summary>
public class MessageData
{
    public string? notify_type;
    public bool force_show_app;
    public string? title;
    public string? body;
    public string? from_avatar;
    public string? url;
    public string? action;
    public string? action_label;
}
