using System.Linq;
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
        Db.Cita(102, 9, "+51");
        Db.Cita(103, 10, "");
        Db.Cita(104, 11, "+5198765400", mensaje: 1);
        Db.Cita(105, 12, "+5198765401", dias: -1);
        Db.Cita(106, 13, "+5198765402", estado: "Pendiente");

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
}
