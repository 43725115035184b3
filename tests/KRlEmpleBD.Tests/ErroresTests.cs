using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;

using KRlEmpleBD;
using Xunit;

namespace KRlEmpleBD.Tests
{
    /// <summary>The rules and error paths that KRlEmple's jobs rest on.</summary>
    [Collection("Servidor")]
    public class ErroresTests
    {
        /// <summary>
        /// The text that, after the server restarts, generico's failing call is expected to end its
        /// COMException message with.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly Servidor servidor;
        object owner = null;

        public ErroresTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_ReportsARejectionABadPayloadAndAMissingServer()
        {
            using KRlEmple emple = new KRlEmple();
            emple.Set_Appserver("localhost", servidor.Puerto);
            // An empty user is refused by the server with 1 and its message, not with an
            // exception.
            Assert.Equal(1, emple.ProgramLogin(new object[] { "" }, out object datos, out string error));
            Assert.Equal("Debe indicar el usuario", error);
            // A plain string instead of an object[] payload is expected to throw a COMException
            // rather than return a code.
            Assert.Throws<COMException>(() => emple.ProgramLogin("ana", out datos, out error));

            using KRlEmple sinServidor = new KRlEmple();
            // PuertoLibre gives a port that nothing listens on, so the connection itself fails.
            sinServidor.Set_Appserver("localhost", Servidor.PuertoLibre());
            // With no server, ProgramLogin still returns 0. The failure shows only as datos 0 and
            // a non-empty error.
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ServerFault_ArrivesAsACOMExceptionWithItsMessage()
        {
            using KRlEmple emple = new KRlEmple();
            emple.Set_Appserver("localhost", servidor.Puerto);
            object parametros = DBNull.Value;
            const string mensaje = "La sesion no ha iniciado: ingrese nuevamente";
            // Nothing has logged in, so the stub's Verificar throws a FaultException. Each of
            // these three kinds of call must surface it as a COMException with the same text.
            Assert.Equal(mensaje, Assert.Throws<COMException>(() => emple.BuscarFechaServidor()).Message);
            Assert.Equal(mensaje, Assert.Throws<COMException>(() => emple.AS_GetRecords("t", -1, out int recs, 0, "",
                ref parametros, ref owner)).Message);
            Assert.Equal(mensaje, Assert.Throws<COMException>(() => emple.EjecutarSQL(new object[] { "SELECT 1" },
                out object filas, out string error)).Message);
        }

        [Fact]
        public void Reconnect_ReplaysTheLoginAfterTheServerRestarts()
        {
            using KRlEmple registros = servidor.Conectar();
            using KRlEmple sql = servidor.Conectar();
            // Its dropped link can leave the channel Opened, which Dispose would then try to close.
            KRlEmple generico = servidor.Conectar();
            using KRlEmple rechazado = new KRlEmple();
            rechazado.Set_Appserver("localhost", servidor.Puerto);
            rechazado.ProgramLogin(new object[] { "" }, out object datos, out string error);

            // The private channel of registros, read by reflection before the restart so its state
            // can be checked afterwards.
            IClientChannel anterior = (IClientChannel)typeof(KRlEmple)
                .GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(registros);

            // Killing the process and starting a new one on the same port drops every session and
            // the in-memory database, so each client must log in again before the server accepts
            // its calls.
            servidor.Detener();
            servidor.Iniciar();

            object parametros = DBNull.Value;
            // This call can only succeed if registros has logged in again on the new server.
            // SQLite gives the integer 7 back as the long 7L.
            object[] filas = (object[])registros.AS_GetRecords("", -1, out int recs, 0, "SELECT 7", ref parametros, ref owner);
            Assert.Equal(new object[] { 7L }, (object[])filas[0]);
            Assert.Equal(CommunicationState.Closed, anterior.State);
            Assert.Equal(new object[] { 8L }, (object[])Servidor.Sql(sql, "SELECT 8")[0]);
            // Unlike registros and sql, generico's call is expected to fail, with a message ending
            // in Inactividad.
            COMException exc = Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out datos));
            Assert.EndsWith(Inactividad, exc.Message);
            // rechazado's only login used an empty user, so its call is expected to fail with the
            // server's refusal text.
            exc = Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Debe indicar el usuario", exc.Message);
        }

        [Fact]
        public void Arguments_AreShapedForTheContract()
        {
            using KRlEmple emple = servidor.Conectar();
            object parametros = DBNull.Value;
            // DBNull as Params is expected to go out as one empty string bound to the ?, and
            // Params is expected back as "".
            object[] filas = (object[])emple.AS_GetRecords("", -1, out int recs, 0, "SELECT ?", ref parametros, ref owner);
            Assert.Equal(new object[] { "" }, (object[])filas[0]);
            Assert.Equal("", parametros);
            parametros = 5;
            // A single value is expected to be sent as a one-element array. SQLite returns 5 as
            // 5L.
            filas = (object[])emple.AS_GetRecords("", -1, out recs, 0, "SELECT ?", ref parametros, ref owner);
            Assert.Equal(new object[] { 5L }, (object[])filas[0]);
            Assert.Equal("", parametros);
            parametros = new object[] { 1, 2 };
            // An object[] is sent as it is, one value per ?.
            filas = (object[])emple.AS_GetRecords("", -1, out recs, 0, "SELECT ?, ?", ref parametros, ref owner);
            Assert.Equal(new object[] { 1L, 2L }, (object[])filas[0]);

            // The stub echoes Data, so these show what DBNull becomes before sending: { "" }, both
            // here and for Generic, whose stub returns that length, 1.
            Assert.Equal(new object[] { "" }, (object[])emple.AS_DataRequest("p", DBNull.Value));
            Assert.Equal(1, emple.Generic(DBNull.Value, out object datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KRlEmple emple = servidor.Conectar();
            // Once Dispose has run, any further call is expected to throw a COMException.
            emple.Dispose();
            Assert.Throws<COMException>(() => emple.BuscarFechaServidor());
        }
    }
}
