namespace BotCitasService;
using System.Collections.Generic;

/// <summary>
/// Per-message result from the API; matched to appointments by list position, not by number.
/// </summary>
public class ResponseData {
    public string celular { get; set; }
    public int? id_sms { get; set; }
}

/// <summary>
/// Top-level API reply; a message without an entry in data counts as a failed send.
/// </summary>
public class Response {
    public string message { get; set; }
    public string status { get; set; }
    public List<ResponseData> data { get; set; }
}
