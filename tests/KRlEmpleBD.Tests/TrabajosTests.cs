using System;

using KRlEmpleBD;
using Xunit;

namespace KRlEmpleBD.Tests
{
    /// <summary>One test a job of KRlEmple, each through the stand-in application server.</summary>
    [Collection("Servidor")]
    public class TrabajosTests
    {
        readonly Servidor servidor;
        object owner = null;

        public TrabajosTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Logs in and creates a fresh table holding the rows 1 uno, 2 dos and 3 tres. The caller
        /// must dispose the returned connection.
        /// </summary>
        KRlEmple ConTabla(out string tabla)
        {
            KRlEmple emple = servidor.Conectar();
            tabla = Servidor.Tabla();
            Servidor.Sql(emple, "CREATE TABLE " + tabla + " (id INTEGER PRIMARY KEY, nombre TEXT)");
            Servidor.Sql(emple, "INSERT INTO " + tabla + " VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')");
            return emple;
        }

        /// <summary>The operation and arguments that the server recorded for usuario's call.</summary>
        static object[] Llamada(KRlEmple emple, string usuario)
        {
            // The user is unique to the test, so the first row is its one recorded call: the
            // operation name and its arguments joined with |.
            return (object[])Servidor.Sql(emple, "SELECT operacion, argumentos FROM Llamadas WHERE usuario = ?", usuario)[0];
        }

        [Fact]
        public void SetAppserver_PointsTheNextCallsAtTheNewServer()
        {
            using KRlEmple emple = new KRlEmple();
            // No server listens at this first address. The login after the second Set_Appserver
            // succeeds, which shows that the last address is the one used.
            emple.Set_Appserver("localhost", Servidor.PuertoLibre());
            emple.Set_Appserver("localhost", servidor.Puerto);
            emple.ProgramLogin(new object[] { "ana" }, out object datos, out string error);
            Assert.Equal("ana", ((object[])datos)[0]);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServersAnswer()
        {
            using KRlEmple emple = new KRlEmple();
            emple.Set_Appserver("localhost", servidor.Puerto);
            // The stub answers 0, an empty error and { user, its DateTime.Now }.
            Assert.Equal(0, emple.ProgramLogin(new object[] { "ana" }, out object datos, out string error));
            Assert.Equal("", error);
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.IsType<DateTime>(((object[])datos)[1]);
        }

        [Fact]
        public void AS_GetRecords_ReadsTheProvidersRows()
        {
            using KRlEmple emple = ConTabla(out string tabla);
            object parametros = DBNull.Value;
            // Count 2 cuts the three rows to two and sets RecsOut to 2. The stub reads the whole
            // table only when CommandText is "", so this expects a null CommandText to reach it as
            // "".
            object[] filas = (object[])emple.AS_GetRecords(tabla, 2, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(new object[] { 1L, "uno" }, (object[])filas[0]);
            Assert.Equal(new object[] { 2L, "dos" }, (object[])filas[1]);
        }

        [Fact]
        public void AS_ApplyUpdates_AppliesTheDeltaAndHandsBackTheErrors()
        {
            using KRlEmple emple = ConTabla(out string tabla);
            object delta = new object[] { new object[] { 7, "siete" } };
            // The stub returns null when no row fails, and the test expects that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, emple.AS_ApplyUpdates(tabla, delta, -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Single(Servidor.Sql(emple, "SELECT * FROM " + tabla + " WHERE nombre = ?", "siete"));

            // Sending the same row again repeats id 7, the primary key, so SQLite's UNIQUE
            // constraint error comes back as the one error text.
            object[] textos = (object[])emple.AS_ApplyUpdates(tabla, delta, -1, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (string)textos[0], StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void AS_GetProviderNames_And_AS_GetParams_DescribeTheProviders()
        {
            using KRlEmple emple = ConTabla(out string tabla);
            // The list holds every table of the shared database, including Llamadas and other
            // tests' tables, so the test checks only that this table is in it.
            Assert.Contains(tabla, ((string)emple.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "id", "nombre" }, (object[])emple.AS_GetParams(tabla, ref owner));
        }

        [Fact]
        public void AS_RowRequest_FindsTheRowByItsFirstColumn()
        {
            using KRlEmple emple = ConTabla(out string tabla);
            // The stub matches Row against the table's first column, id, so 3 finds the row 3
            // tres.
            Assert.Equal(new object[] { 3L, "tres" }, (object[])emple.AS_RowRequest(tabla, 3, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_SendsTheData()
        {
            using KRlEmple emple = servidor.Conectar();
            Assert.Equal(new object[] { 1, "a" }, (object[])emple.AS_DataRequest("p", new object[] { 1, "a" }));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParams()
        {
            using KRlEmple emple = ConTabla(out string tabla);
            object parametros = new object[] { 5, "cinco" };
            // The params are bound in order to the two ?, inserting the row 5 cinco.
            emple.AS_Execute(tabla, "INSERT INTO " + tabla + " VALUES (?, ?)", ref parametros, ref owner);
            Assert.Equal(new object[] { "cinco" }, (object[])Servidor.Sql(emple, "SELECT nombre FROM " + tabla + " WHERE id = 5")[0]);
        }

        [Fact]
        public void Generic_SendsTheData()
        {
            using KRlEmple emple = servidor.Conectar();
            // The stub echoes the data and returns its length, 2.
            Assert.Equal(2, emple.Generic(new object[] { 1, "a" }, out object datos));
            Assert.Equal(new object[] { 1, "a" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            using KRlEmple emple = servidor.Conectar();
            // Client and server run on the same machine, so a minute either way leaves room for
            // the call's time.
            Assert.InRange(emple.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramsExit()
        {
            // A user name unique to this test makes this call the only Llamadas row that Llamada
            // finds for it.
            string usuario = Servidor.Tabla();
            using KRlEmple emple = servidor.Conectar(usuario);
            emple.ActualizarSalidas("PRG01");
            Assert.Equal(new object[] { "ActualizarSalidas", "PRG01" }, Llamada(emple, usuario));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersEachProgram()
        {
            using KRlEmple emple = servidor.Conectar();
            emple.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "C:\\prog", "U", "ana", out object rutas);
            // The stub builds each path from pStParams, a backslash, the program code and .exe.
            Assert.Equal(new object[] { "C:\\prog\\A.exe", "C:\\prog\\B.exe" }, (object[])rutas);
        }

        [Fact]
        public void GenerarRMT_SendsTheData()
        {
            string usuario = Servidor.Tabla();
            using KRlEmple emple = servidor.Conectar(usuario);
            // The stub returns the item count, 2, and records the items joined with |, so 2026 and
            // 12 become 2026|12.
            Assert.Equal(2, emple.GenerarRMT(new object[] { "2026", 12 }));
            Assert.Equal(new object[] { "GenerarRMT", "2026|12" }, Llamada(emple, usuario));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheCompany()
        {
            string usuario = Servidor.Tabla();
            using KRlEmple emple = servidor.Conectar(usuario);
            emple.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(new object[] { "AsignaEmpresa", "EMP1" }, Llamada(emple, usuario));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheRowsOrTheError()
        {
            using KRlEmple emple = servidor.Conectar();
            // 41 is bound to the ?, so the row holds 42, read back as the long 42L.
            Assert.Equal(0, emple.EjecutarSQL(new object[] { "SELECT ? + 1", 41 }, out object filas, out string error));
            Assert.Equal(new object[] { 42L }, (object[])((object[])filas)[0]);
            // A missing table makes SQLite throw. The stub turns that into 1 and the error text,
            // which names the table.
            Assert.Equal(1, emple.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out filas, out error));
            Assert.Contains("no_existe", error);
        }

        [Fact]
        public void LocalQuery_ReturnsTheRows()
        {
            using KRlEmple emple = servidor.Conectar();
            // The stub passes LocalQuery straight to EjecutarSQL, so the same layout applies: the
            // SQL first, then its values.
            Assert.Equal(0, emple.LocalQuery(new object[] { "SELECT upper(?)", "abc" }, out object filas, out string error));
            Assert.Equal(new object[] { "ABC" }, (object[])((object[])filas)[0]);
        }
    }
}
