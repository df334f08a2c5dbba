using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmIctelBD.Tests
{
    /// <summary>The jobs of KNmIctel against one running stand-in, and the rules they rest on.</summary>
    public class KNmIctelTests : IClassFixture<Server>
    {
        private readonly Server server;

        public KNmIctelTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            var proxy = new KNmIctel();
            proxy.Set_Appserver("localhost", server.Port);
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void LoginWithEmptyUserReturnsOneAndServerText()
        {
            var proxy = new KNmIctel();
            proxy.Set_Appserver("localhost", server.Port);
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "" }, out _, out var error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void DataProviderCalls()
        {
            var proxy = server.Login();
            object owner = "dueno", parameters = new object[] { 1, "a" };
            Assert.Equal(new object[] { 1, "a" }, proxy.AS_GetRecords("clientes", -1, out var recs, 0, "select", ref parameters, ref owner));
            Assert.Equal(2, recs);
            Assert.Equal("delta", proxy.AS_ApplyUpdates("clientes", "delta", 0, out var errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { "x" }, proxy.AS_DataRequest("pedidos", new object[] { "x" }));
            Assert.Equal("fila", proxy.AS_RowRequest("pedidos", "fila", 1, ref owner));
            // AS_GetParams gives back OwnerData, so the owner set above returns as "dueno".
            Assert.Equal("dueno", proxy.AS_GetParams("pedidos", ref owner));
            proxy.AS_Execute("pedidos", "delete", ref parameters, ref owner);
            // Names are kept in first-call order and not repeated: "clientes" from AS_GetRecords,
            // then "pedidos" from AS_DataRequest; the later "pedidos" calls add nothing, and the
            // list arrives as one comma-joined string.
            Assert.Equal("clientes,pedidos", proxy.AS_GetProviderNames());
        }

        [Fact]
        public void GetRecordsShapesParamsAndResetsThem()
        {
            var proxy = server.Login();
            object owner = null, parameters = 5;
            // A scalar 5 comes back as {5} with a count of 1, so KNmIctel wraps a non-array Params
            // in a one-element array, and the ref argument afterwards reads "" rather than what
            // the server returned.
            Assert.Equal(new object[] { 5 }, proxy.AS_GetRecords("p", -1, out var recs, 0, null, ref parameters, ref owner));
            Assert.Equal(1, recs);
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            Assert.Equal(new object[] { "" }, proxy.AS_GetRecords("p", -1, out _, 0, "select", ref parameters, ref owner));
        }

        [Fact]
        public void NullAndDBNullBecomeVariantsTheServerTakes()
        {
            var proxy = server.Login();
            object owner = null;
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("p", null, 0, out _, ref owner));
            Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("p", DBNull.Value));
            // DBNull becomes {""} here too, so Generic, which returns the input's length, gives 1.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out var dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void ProgramServices()
        {
            var proxy = server.Login();
            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out var dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            // Server and tests share one machine, so a one-minute window is enough.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("P01");
            proxy.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "P01", "P02" }, dataOut);
            // GenerarRMT returns the number of items sent, 3 here.
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
            proxy.AsignaEmpresa(new object[] { "E1" });
        }

        [Fact]
        public void EjecutarSQL()
        {
            var proxy = server.Login();
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select 1" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProcesarAndProgreso()
        {
            var proxy = server.Login();
            Assert.Equal(0, proxy.procesar(new object[] { "lote" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "lote" }, dataOut);
            Assert.Equal(0, proxy.progreso(new object[] { "lote" }, out dataOut, out error));
            Assert.Equal(new object[] { "lote" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ServerFaultsAreCOMExceptionsWithTheServerText()
        {
            var proxy = server.Login();
            object parameters = null, owner = null;
            Assert.Equal("Comando vacio", Assert.Throws<COMException>(() => proxy.AS_Execute("p", "", ref parameters, ref owner)).Message);

            var anonymous = new KNmIctel();
            anonymous.Set_Appserver("localhost", server.Port);
            var ex = Assert.Throws<COMException>(() => anonymous.EjecutarSQL(new object[] { "select 1" }, out _, out _));
            Assert.Equal("Sesion sin usuario: ingrese con ProgramLogin", ex.Message);
        }

        [Fact]
        public void CallBeforeSetAppserverIsCOMException()
        {
            // With no Set_Appserver there is no channel, and the call fails as a COMException.
            Assert.Throws<COMException>(() => new KNmIctel().BuscarFechaServidor());
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var proxy = server.Login();
            proxy.Dispose();
            // Once disposed, the proxy's calls fail as COMException instead of reaching the
            // server.
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }
    }
}
