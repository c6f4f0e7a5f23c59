/*
 * One reminder for the API: the phone number and its text.
 */
namespace BotCitasService;

public class Message
{
    public string cellphone { get; set; }
    public string message { get; set; }
}
