/*
 * Sends reminder messages for today's appointments in state 'Atendido' and records each outcome.
 * Main calls GetInfoCitas, which reads appointments not yet messaged that have a usable mobile
 * number, then passes the list to SendMessagesAsync. That method posts all reminders in one JSON
 * request, matches reply entries back to appointments by position, and calls insert_respuesta for
 * each one. insert_respuesta logs the result and sets citado_mensaje to 1, so the appointment is
 * not picked up again. Both database methods read the connection string from BOTCITAS_DB when it
 * is set.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Npgsql;
using System.Text;

namespace BotCitasService;

public class Program
{
    /// <summary>
    /// Runs one query and maps each row to a Cita; id_sms stays null here and is filled in only
    /// after sending. A row is kept only when the appointment is 'Atendido', citado_fec is today,
    /// citado_mensaje is 0, the service id is 1 to 5, a specialty id resolves, and the phone is
    /// exactly 11 characters starting with '+519'.
    /// </summary>
    public static List<Cita> GetInfoCitas()
    {
        // insert_respuesta repeats this same lookup, so any change to the connection settings must
        // be made in both places.
        string connectionString = Environment.GetEnvironmentVariable("BOTCITAS_DB") ?? "Server=192.168.18.154;Database=clinicdb;User ID=postgres;Password=YOUR_DB_PASSWORD;Port=5432;Include Error Detail=true";

        using var connection = new NpgsqlConnection(connectionString);
        connection.Open();
        // The CASE picks the specialty id. For rest_id 2 it is 7 when radm_uso is 'CI', or the
        // product's ptramite_official_id when radm_uso is empty. Every other row uses the
        // request's espe_id. The celular subquery reads the mobile number of the same ate_citado
        // row, and DISTINCT drops identical rows the joins can repeat.
        string query = @"
            SELECT
                paciente AS nombre,
                datoscita AS id_cita,
                speciality_id AS id_especialidad,
                id_patient AS id_paciente,
                especialidad AS nombre,
                citados AS fecha,
                especialidad AS especialidad,
                celular AS celular
            FROM (
                SELECT DISTINCT
                    c.citado_id AS id,
                    CONCAT(c.citado_nombres, ' ', c.citado_apepaterno, ' ', c.citado_apematerno) AS paciente,
                    CONCAT(c.cita_id, '-', c.consultorio_id, '-', c.servicio_id, '-', c.especial_id) AS datoscita,
                    rp.rest_id AS servicio_id,
                    CASE
                        WHEN rp.rest_id = 2 AND cs.radm_uso = 'CI' THEN 7
                        WHEN rp.rest_id = 2 AND cs.radm_uso = '' THEN (
                            SELECT ptramite_official_id
                            FROM sales_product sp 
                            WHERE cp.prod_id = sp.prod_id
                            LIMIT 1
                        )
                        ELSE cs.espe_id
                    END AS speciality_id,
                    u.id_patient AS id_patient,
                    ( 
                        SELECT especialidad
                        FROM res_especialidad re
                        WHERE re.espe_id = cs.espe_id 
                        LIMIT 1 
                    ) AS especialidad,
                    ( 
                        SELECT UPPER(se.espe_nombre)
                        FROM sales_especialidad se
                        WHERE se.espe_id = cs.espe_id 
                        LIMIT 1 
                    ) AS sespecialidad,
                    ( SELECT citado_moviltelf 
                        FROM ate_citado acita 
                        WHERE acita.cita_id = c.cita_id 
                        AND acita.consul_id = c.consultorio_id 
                        AND acita.citado_id = c.citado_id 
                        AND acita.serv_id = c.servicio_id 
                        LIMIT 1) AS celular,
                    cs.csoli_fecsolicitud AS citados
                FROM ate_cita c 
                INNER JOIN ate_citado cit ON cit.cita_id = c.cita_id 
                AND cit.consul_id = c.consultorio_id 
                AND cit.citado_id = c.citado_id 
                AND cit.serv_id = c.servicio_id 
                INNER JOIN reservas_consulta rv ON rv.resc_id = c.resc_id
                INNER JOIN sales_paciente cp ON c.pac_id = cp.pac_id
                INNER JOIN users u ON u.id = cp.users_id
                INNER JOIN caja_solicitud cs ON cs.csoli_numservicio = c.cita_id
                AND cs.espe_id = c.especial_id
                AND cs.pac_id = u.id_patient
                AND cs.csoli_estado = 'S'
                INNER JOIN reservas_recurso rr ON rv.recu_id = rr.recu_id
                INNER JOIN reservas_estacion re ON re.rest_id = rr.rest_id
                INNER JOIN reservas_plantilla rp ON re.rest_id = rp.rest_id
                INNER JOIN consul_consultorio co ON co.cons_id = rp.cons_id
                WHERE c.cita_estado = 'Atendido' AND citado_fec = DATE(NOW())
                    AND citado_mensaje = 0
            ) AS subconsulta
            WHERE id IS NOT NULL
                AND speciality_id IS NOT NULL
                AND servicio_id IN (1,2,3,4,5)
                AND celular IS NOT NULL
                AND celular <> ''
                AND celular <> '+51'
                AND LENGTH(celular) = 11
                AND celular LIKE '+519%';
            ";

        using var cmd = new NpgsqlCommand(query, connection);
        var reader = cmd.ExecuteReader();

        var data = new List<Cita>();

        while (reader.Read())
        {
            // id_cita comes from datoscita, which the query builds by joining four ids with
            // hyphens: cita_id, consultorio_id, servicio_id and especial_id.
            string[] datoscita = Convert.ToString(reader["id_cita"]).Split('-');
            // For example, datoscita '10-3-2-5' gives id_cita 10, id_consultorio 3 and id_servicio
            // 2. The fourth part is not read, because id_especialidad comes from the computed
            // speciality_id column.
            data.Add(new Cita
            {
                id_cita = Convert.ToInt32(datoscita[0]),
                id_consultorio = Convert.ToInt32(datoscita[1]),
                id_servicio = Convert.ToInt32(datoscita[2]),
                id_especialidad = Convert.ToInt32(reader["id_especialidad"]),
                id_paciente = Convert.ToInt32(reader["id_paciente"]),
                paciente = Convert.ToString(reader["nombre"]),
                fecha = Convert.ToDateTime(reader["fecha"]),
                especialidad = Convert.ToString(reader["especialidad"]),
                celular = Convert.ToString(reader["celular"])
            });
        }

        reader.Close();

        Console.WriteLine("range -> " + data.Count.ToString());

        return data;
    }

    /// <summary>
    /// Stores the send result for one appointment, then flags its ate_citado row as messaged.
    /// sms_exitoso is true exactly when id_sms has a value. The UPDATE sets citado_mensaje to 1
    /// whether or not the send succeeded, so GetInfoCitas will not return this appointment again.
    /// Any exception is printed and turned into false instead of propagating.
    /// </summary>
    public static bool insert_respuesta(Cita cita)
    {
        try
        {
            string connectionString = Environment.GetEnvironmentVariable("BOTCITAS_DB") ?? "Server=192.168.18.154;Database=clinicdb;User ID=postgres;Password=YOUR_DB_PASSWORD;Port=5432;Include Error Detail=true";
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();

            string query = "INSERT INTO ate_respuesta_sms(cita_id,citado_id,sms_exitoso,sms_fecha_registro,sms_numero_id) VALUES (@cita_id,@citado_id,@sms_exitoso,@sms_fecha_registro,@sms_numero_id)";

            using var cmd = new NpgsqlCommand(query, connection);
            cmd.Parameters.AddWithValue("@cita_id", cita.id_cita);
            cmd.Parameters.AddWithValue("@citado_id", cita.id_paciente);
            cmd.Parameters.AddWithValue("@sms_exitoso", cita.id_sms != null);
            cmd.Parameters.AddWithValue("@sms_fecha_registro", DateTime.Now);
            // The cast to object lets a null id_sms fall back to DBNull.Value, which is written as
            // SQL NULL.
            cmd.Parameters.AddWithValue("@sms_numero_id", (object)cita.id_sms ?? DBNull.Value);

            cmd.ExecuteNonQuery();

            string query2 = "UPDATE ate_citado SET citado_mensaje=1 WHERE cita_id=@cita_id AND consul_id=@consul_id AND citado_id=@citado_id AND serv_id=@serv_id";

            using var cmd2 = new NpgsqlCommand(query2, connection);
            cmd2.Parameters.AddWithValue("@cita_id", cita.id_cita);
            cmd2.Parameters.AddWithValue("@citado_id", cita.id_paciente);
            cmd2.Parameters.AddWithValue("@serv_id", cita.id_servicio);
            cmd2.Parameters.AddWithValue("@consul_id", cita.id_consultorio);

            cmd2.ExecuteNonQuery();

            return true;
        }catch(Exception e)
        {
            Console.WriteLine(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Builds one request holding a message per appointment, posts it, and stores a result for each
    /// appointment. The returned task always yields null. The endpoint comes from BOTCITAS_API_URL
    /// when that variable is set.
    /// </summary>
    public static async Task<object> SendMessagesAsync(List<Cita> citas)
    {
        using var client = new HttpClient();
        HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("BOTCITAS_API_URL") ?? "https://api.messaging.example/api/whatsapp/sendMessage");
        Console.WriteLine("cant: " + citas.Count);
        List<Message> data = new List<Message>();
        for(int i = 0; i < citas.Count; ++i){
            // Substring(1) drops the leading '+', so '+5199887766' is sent as '5199887766'. The
            // date is written as day-month-year with hyphens.
            data.Add(new Message{
                cellphone = citas[i].celular.Substring(1),
                message = "Buen día "+citas[i].paciente+@", le informamos que su próxima cita es el "+citas[i].fecha.ToString("dd-MM-yyyy")+@" al medio día en el consultorio "+citas[i].especialidad+@", IMPORTANTE solo se permitira 15 minutos de tolerancia luego de ello se le dará por NO ASISTIDA y debera esperar atención libre. Si no va asistir puede anular de forma sencilla a través de la aplicación CitasApp en el siguiente link: citasapp.example/app. Saludos cordiales"
            });
        }
        // Every appointment goes into this single request, next to the fixed token, email and
        // type_send values.
        RequestMessage requestMessage = new RequestMessage
        {
            token = "YOUR_API_TOKEN",
            email = "sender@example.com",
            type_send = "1",
            data = data
        };
        // Newtonsoft keeps the property names as written, so the JSON keys are token, email,
        // type_send and data, and each message has cellphone and message keys.
        httpRequest.Content = new StringContent(JsonConvert.SerializeObject(requestMessage), Encoding.UTF8, "application/json");
        HttpResponseMessage httpResponse = await client.SendAsync(httpRequest); //We send the content
        // Content is checked before reading, so a reply without a body leaves responseBody null.
        var responseBody = httpResponse.Content is object ? await httpResponse.Content.ReadAsStringAsync() : null;
        Console.WriteLine(responseBody);
        // An error status, an empty body or a reply without data leaves every id_sms null, so
        // each send is stored as failed.
        Response response = httpResponse.IsSuccessStatusCode ? JsonConvert.DeserializeObject<Response>(responseBody) : null;
        Console.WriteLine("cant: " + response?.data?.Count.ToString());
        // Results are assigned by index, so this relies on the API returning one entry per message
        // in send order; a message without an entry is stored as failed.
        for(int i = 0; i < citas.Count; ++i)
        {
            citas[i].id_sms = response?.data?.Count > i ? response.data[i].id_sms : null;
            // Each call opens its own connection, so an error on one appointment is printed and
            // the loop moves on to the rest.
            insert_respuesta(citas[i]);
        }
        return null;
    }

    /// <summary>
    /// Sending works on the list that GetInfoCitas returns, so fetching must finish first. A second
    /// run on the same day skips appointments that insert_respuesta has already flagged.
    /// </summary>
    public static async Task Main(string[] args)
    {
        var citas = Program.GetInfoCitas();
        await Program.SendMessagesAsync(citas);
        Console.WriteLine("finish");
    }
}
