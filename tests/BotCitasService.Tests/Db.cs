/*
 * Gives the tests direct access to the PostgreSQL database whose connection string is in the
 * BOTCITAS_DB environment variable. Rows runs any SQL with positional parameters and returns each
 * row as an object array. Insert builds a positional INSERT on top of Rows, and Reset and Cita
 * build fixtures from Insert. Tests call Reset first so each starts from empty tables, and the
 * assembly attribute turns off parallel test runs because every test shares this one database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BotCitasService.Tests;

/// <summary>
/// Seeds and reads the test database named by BOTCITAS_DB.
/// </summary>
public static class Db
{
    /// <summary>
    /// Opens a new connection on each call. Values bind in order to $1, $2 and so on as unnamed
    /// parameters. Statements that return no rows, such as INSERT or TRUNCATE, give an empty list.
    /// </summary>
    public static List<object[]> Rows(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("BOTCITAS_DB"));
        connection.Open();
        using var cmd = new NpgsqlCommand(sql, connection);
        foreach (var value in values)
            cmd.Parameters.Add(new NpgsqlParameter { Value = value });
        using var reader = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    public static void Insert(string table, params object[] values)
    {
        // For example, Insert("t", 5, "x") runs INSERT INTO t VALUES ($1, $2). No column list is
        // given, so the values must match the table's column count and order.
        Rows($"INSERT INTO {table} VALUES ({string.Join(", ", values.Select((v, i) => "$" + (i + 1)))})", values);
    }

    /// <summary>
    /// Empties every table, then adds the station, office 12 and specialty 3 that seeded appointments share.
    /// </summary>
    public static void Reset()
    {
        Rows("TRUNCATE ate_cita, ate_citado, reservas_consulta, reservas_recurso, reservas_estacion, reservas_plantilla, consul_consultorio, sales_paciente, sales_product, users, caja_solicitud, res_especialidad, sales_especialidad, ate_respuesta_sms");
        Insert("reservas_consulta", 1, 1);
        Insert("reservas_recurso", 1, 1);
        Insert("reservas_estacion", 1);
        Insert("reservas_plantilla", 1, 12);
        Insert("consul_consultorio", 12);
        Insert("res_especialidad", 3, "CARDIOLOGIA");
    }

    /// <summary>
    /// One appointment through every join the load query makes; the patient id also stands as
    /// citado, user and patient.
    /// </summary>
    public static void Cita(int cita, int paciente, string celular, int dias = 0, int mensaje = 0, string estado = "Atendido", int consultorio = 12, int servicio = 1)
    {
        // The 3 here is the specialty id that Reset inserts into res_especialidad as CARDIOLOGIA.
        Insert("ate_cita", cita, consultorio, servicio, 3, paciente, "Ana", "Rojas", "Paz", 1, paciente, estado);
        // dias offsets the date from today, so -1 means yesterday. mensaje is the citado_mensaje
        // flag, which is 0 until a result is recorded.
        Insert("ate_citado", cita, consultorio, paciente, servicio, celular, DateTime.Today.AddDays(dias), mensaje);
        Insert("sales_paciente", paciente, paciente, 1);
        Insert("users", paciente, paciente);
        // Every seeded appointment gets the same Fecha, which the tests compare exactly.
        Insert("caja_solicitud", cita, 3, paciente, "S", "", Fecha);
    }

    public static readonly DateTime Fecha = new DateTime(2026, 12, 1, 9, 30, 0);
}
