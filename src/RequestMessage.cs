/*
 * Request body for the messaging API: credentials, send type and the message list.
 */
namespace BotCitasService;
using System.Collections.Generic;

public class RequestMessage {
    public string token { get; set; }
    public string email { get; set; }
    public string type_send { get; set; }
    public List<Message> data { get; set; }
}
