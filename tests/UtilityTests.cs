using System;
using System.Linq;
using Xunit;

namespace KBpRecEvBD.Tests
{
    public class UtilityTests : ServerTest
    {
        public UtilityTests()
        {
            Login("ana", out _, out _);
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyStringAndReturnsTheServerArray()
        {
            Assert.Equal(1, component.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { string.Empty }, (object[])dataOut);

            component.Generic(new object[] { "a", 2 }, out dataOut);
            Assert.Equal(new object[] { "a", 2 }, (object[])dataOut);
        }

        [Fact]
        public void ServerDateIsNow()
        {
            Assert.InRange(component.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ExitsReachTheServerAndPathsComeBack()
        {
            component.ActualizarSalidas("PRG01");
            // Sessions.Last() is the session that the constructor's login opened, so its Salida
            // holds the last code sent.
            Assert.Equal("PRG01", server.Sessions.Last().Salida);

            component.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "A", "ana", out object programs);
            Assert.Equal(new object[] { "PRG01", "PRG02" }, (object[])programs);
        }

        [Fact]
        public void GenerarRMTReturnsTheServerResult()
        {
            Assert.Equal(1, component.GenerarRMT(new object[] { "2026" }));
            Assert.Equal(0, component.GenerarRMT(new object[0]));
        }

        [Fact]
        public void CompanyReachesTheSession()
        {
            component.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(new object[] { "EMP01" }, server.Sessions.Last().Empresa);
        }

        [Fact]
        public void SqlResultArrayAndErrorComeBack()
        {
            Assert.Equal(1, component.EjecutarSQL(new object[] { "select 1", 7 }, out object dataOut, out string error));
            Assert.Equal(new object[] { "select 1", 7 }, (object[])dataOut);
            Assert.Equal(string.Empty, error);

            Assert.Equal(0, component.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
        }
    }
}
