/*
 * Tests the Program reminder job against the shared test database. Each test resets the tables
 * through Db, seeds rows, calls one Program method and then reads the tables back. The first test
 * checks which appointments GetInfoCitas loads. The second checks that insert_respuesta records a
 * result row and sets citado_mensaje. The third runs Main end to end while capturing console
 * output.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BotCitasService.Tests;

public class ProgramTests
{
    [Fact]
    public void GetInfoCitas_LoadsOnlyTodaysAttendedUnnotifiedWithValidMobile()
    {
        Db.Reset();
        Db.Cita(100, 7, "+5198765432");
        Db.Cita(101, 8, "+5191234567");
        // Appointments 102 to 106 each break exactly one rule: the phone is only a prefix, the
        // phone is empty, the appointment is already notified, it is dated yesterday, or its state
        // is not Atendido.
        Db.Cita(102, 9, "+51");
        Db.Cita(103, 10, "");
        Db.Cita(104, 11, "+5198765400", mensaje: 1);
        Db.Cita(105, 12, "+5198765401", dias: -1);
        Db.Cita(106, 13, "+5198765402", estado: "Pendiente");

        // Sorting by id makes the assertions independent of the order the query returns.
        var citas = Program.GetInfoCitas().OrderBy(c => c.id_cita).ToList();

        Assert.Equal(new[] { 100, 101 }, citas.Select(c => c.id_cita));
        Assert.Equal(new[] { 7, 8 }, citas.Select(c => c.id_paciente));
        Assert.Equal(new[] { "+5198765432", "+5191234567" }, citas.Select(c => c.celular));
        Assert.All(citas, c =>
        {
            Assert.Equal("Ana Rojas Paz", c.paciente);
            Assert.Equal(3, c.id_especialidad);
            Assert.Equal("CARDIOLOGIA", c.especialidad);
            Assert.Equal(Db.Fecha, c.fecha);
        });
    }

    [Fact]
    public void InsertRespuesta_StoresResultWithOrWithoutIdAndFlagsPatient()
    {
        Db.Reset();
        // Only ate_citado rows are seeded, enough for the rows insert_respuesta adds and updates.
        Db.Insert("ate_citado", 100, 12, 7, 1, "+5198765432", DateTime.Today, 0);
        Db.Insert("ate_citado", 101, 14, 8, 2, "+5191234567", DateTime.Today, 0);

        Assert.True(Program.insert_respuesta(new Cita { id_cita = 100, id_consultorio = 12, id_servicio = 1, id_paciente = 7, id_sms = 55 }));
        // A null id_sms is stored as sms_exitoso false with a NULL sms_numero_id, as the second
        // expected row shows.
        Assert.True(Program.insert_respuesta(new Cita { id_cita = 101, id_consultorio = 14, id_servicio = 2, id_paciente = 8, id_sms = null }));

        var stored = Db.Rows("SELECT cita_id, citado_id, sms_exitoso, sms_numero_id, sms_fecha_registro IS NOT NULL FROM ate_respuesta_sms ORDER BY cita_id");
        Assert.Equal(2, stored.Count);
        Assert.Equal(new object[] { 100, 7, true, 55, true }, stored[0]);
        Assert.Equal(new object[] { 101, 8, false, DBNull.Value, true }, stored[1]);
        // Both citado rows are expected to change from 0 to 1.
        Assert.All(Db.Rows("SELECT citado_mensaje FROM ate_citado"), row => Assert.Equal(1, row[0]));
    }

    [Fact]
    public async Task Main_SendsEveryReminderAndRecordsEachResult()
    {
        Db.Reset();
        Db.Cita(100, 7, "+5198765432");
        Db.Cita(101, 8, "+5191234567", consultorio: 14, servicio: 2);
        // Console output is captured to check Main's log. The finally block restores it even if
        // Main throws.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            await Program.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
        }

        var stored = Db.Rows("SELECT cita_id, sms_exitoso, sms_numero_id FROM ate_respuesta_sms ORDER BY cita_id");
        Assert.Equal(new object[] { 100, 101 }, stored.Select(row => row[0]));
        Assert.All(stored, row => Assert.Equal(true, row[1]));
        var ids = stored.Select(row => (int)row[2]).ToList();
        Assert.All(ids, id => Assert.True(id > 0));
        // Distinct positive ids show that each message got its own sms id.
        Assert.NotEqual(ids[0], ids[1]);
        Assert.All(Db.Rows("SELECT citado_mensaje FROM ate_citado"), row => Assert.Equal(1, row[0]));
        // The count 2 matches the two seeded appointments. The logged numbers appear quoted and
        // without the plus sign.
        Assert.Contains("range -> 2", output.ToString());
        Assert.Contains("\"5198765432\"", output.ToString());
        Assert.Contains("\"5191234567\"", output.ToString());
        Assert.Contains("finish", output.ToString());
    }
}
