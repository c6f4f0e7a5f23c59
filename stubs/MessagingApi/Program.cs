// Stand-in for the WhatsApp messaging API that BotCitasService posts to; not the real service.
// Listens on http://127.0.0.1:PORT/ (PORT the first argument, else 8099) and answers each POSTed
// batch with one {celular, id_sms} entry per message, in the order received, writing every message
// it takes to the console.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MessagingApi;

public class Program
{
    public static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8099") + "/");
        listener.Start();
        int nextId = 1;
        while (true)
        {
            var context = listener.GetContext();
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 405;
                context.Response.Close();
                continue;
            }
            using var reader = new StreamReader(context.Request.InputStream);
            JObject request = JObject.Parse(reader.ReadToEnd());
            var data = new JArray();
            foreach (var message in request["data"])
            {
                Console.WriteLine(message["cellphone"] + " " + message["message"]);
                data.Add(new JObject { ["celular"] = message["cellphone"], ["id_sms"] = nextId++ });
            }
            var response = new JObject { ["message"] = "sent", ["status"] = "ok", ["data"] = data };
            byte[] body = Encoding.UTF8.GetBytes(response.ToString(Formatting.None));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
