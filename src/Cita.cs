/*
 * Holds one appointment row read from the database, plus the message id set after sending, used to
 * build and log a reminder.
 */
namespace BotCitasService;
using System;

public class Cita
{
    public int id_cita {get; set;}
    public int id_consultorio {get; set;}
    public int id_servicio {get; set;}
    public int? id_sms { get; set; }
    public int id_especialidad {get; set;}
    public int id_paciente {get; set;}
    public string paciente {get; set;}
    public DateTime fecha { get; set;}
    public string especialidad { get; set;}
    public string celular { get; set;}
}
