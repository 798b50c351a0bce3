using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using visio_win.Sources.Datas;
using visio_win.Sources.Logic;

namespace visio_win.Sources.Utils;

public static class WebViewEventsUtils
{
    /// <summary>
    /// JSON reçu par AppsActionResult de la page web, avec les noms des arguments de la notification toast
    /// </summary>
    /// <param name="postMessageData">Données du message</param>
    /// <returns>le JSON ou null</returns>
    public static string? PostMessageDataToJSON(PostMessageData postMessageData)
    {
        try
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object?>
            {
                ["user_id"] = postMessageData.UserId,
                [nameof(MessageData.notify_type)] = postMessageData.NotifyType,
                [nameof(MessageData.action)] = postMessageData.Action,
                [nameof(MessageData.url)] = postMessageData.Url,
            });
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(nameof(WebViewEventsUtils), nameof(PostMessageDataToJSON), exception);
            return null;
        }
    }
}
