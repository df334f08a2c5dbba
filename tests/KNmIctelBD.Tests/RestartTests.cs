using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmIctelBD.Tests
{
    /// <summary>
    /// A restart of the stand-in cuts every session, as a lost connection does. These tests have a
    /// server of their own, so that no other test loses its session.
    /// </summary>
    public class RestartTests : IClassFixture<Server>
    {
        private readonly Server server;

        public RestartTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void EjecutarSQLReconnectsReplaysLoginAndRetries()
        {
            var proxy = server.Login();
            server.Restart();
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select 1" }, out var dataOut, out _));
            Assert.Equal(new object[] { "select 1" }, dataOut);
        }

        [Fact]
        public void GetRecordsReconnectsReplaysLoginAndRetries()
        {
            var proxy = server.Login();
            server.Restart();
            object parameters = new object[] { "a" }, owner = null;
            Assert.Equal(new object[] { "a" }, proxy.AS_GetRecords("p", -1, out _, 0, "select", ref parameters, ref owner));
        }

        [Fact]
        public void TimeoutsAreReportedNotRetried()
        {
            // The server may have run the call before the time ran out, so it is not sent again.
            var proxy = WithNoTime(server.Login());
            Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "insert" }, out _, out _));
            // A call that timed out holds up the stand-in's listener, so each case gets a new one.
            server.Restart();
            proxy = WithNoTime(server.Login());
            object owner = null;
            Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("p", new object[] { 1 }, 0, out _, ref owner));
            server.Restart();
        }

        /// <summary>Makes every call over the proxy's present channel time out.</summary>
        private static KNmIctel WithNoTime(KNmIctel proxy)
        {
            var channel = typeof(KNmIctel).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.Zero;
            return proxy;
        }

        [Fact]
        public void GenericAndExecuteDoNotRetry()
        {
            var proxy = server.Login();
            server.Restart();
            var ex = Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

            proxy = server.Login();
            server.Restart();
            object parameters = null, owner = null;
            Assert.Throws<COMException>(() => proxy.AS_Execute("p", "delete", ref parameters, ref owner));
        }

        [Fact]
        public void ProgramLoginOverDeadChannelReturnsZeroWithTheMessage()
        {
            var proxy = server.Login();
            server.Restart();
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana" }, out var dataOut, out var error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ReconnectWithRefusedLoginIsCOMException()
        {
            var proxy = new KNmIctel();
            proxy.Set_Appserver("localhost", server.Port);
            proxy.BuscarFechaServidor();
            server.Restart();
            var ex = Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "select 1" }, out _, out _));
            Assert.Equal("Usuario no valido", ex.Message);
        }

        [Fact]
        public void DisposeAbortsAFaultedChannel()
        {
            var proxy = server.Login();
            server.Restart();
            // The first call over the cut link fails with the channel still open; the second faults it.
            Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[] { 1 }));
            Assert.Throws<COMException>(() => proxy.GenerarRMT(new object[] { 1 }));
            proxy.Dispose();
        }
    }
}
