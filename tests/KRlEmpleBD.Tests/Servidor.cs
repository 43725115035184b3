using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

using KRlEmpleBD;
using Xunit;

namespace KRlEmpleBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/KRlEmpleWCF, under Mono) on a free port of this
    /// machine for the tests of the collection, and connects KRlEmple to it as the host does.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        /// <summary>
        /// Chosen once and kept, so a restart by Iniciar listens where existing clients already
        /// point.
        /// </summary>
        public readonly string Puerto = PuertoLibre();
        Process proceso;

        public Servidor()
        {
            Iniciar();
        }

        public static string PuertoLibre()
        {
            // Port 0 makes the OS pick a free loopback port. The listener is stopped at once, so
            // the port is only known to be free at that moment.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto.ToString();
        }

        public void Iniciar()
        {
            string raiz = AppContext.BaseDirectory;
            // Walks up from the test binaries to the folder holding the solution. If none is
            // found, GetDirectoryName ends at null and Path.Combine throws.
            while (!File.Exists(Path.Combine(raiz, "KRlEmpleBD.sln")))
            {
                raiz = Path.GetDirectoryName(raiz);
            }
            // Takes the first KRlEmpleWCF.exe in any build folder under bin. If none has been
            // built, indexing [0] throws.
            string exe = Directory.GetFiles(Path.Combine(raiz, "stubs", "KRlEmpleWCF", "bin"), "KRlEmpleWCF.exe",
                SearchOption.AllDirectories)[0];
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
            // The stub prints its escuchando line only after host.Open, so this read blocks until
            // the server accepts connections.
            Assert.Contains("escuchando", proceso.StandardOutput.ReadLine());
        }

        public void Detener()
        {
            // Waiting for the exit lets the port be released before Iniciar starts the next
            // process.
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }

        public KRlEmple Conectar(string usuario = "prueba")
        {
            KRlEmple emple = new KRlEmple();
            emple.Set_Appserver("localhost", Puerto);
            emple.ProgramLogin(new object[] { usuario }, out object datos, out string error);
            return emple;
        }

        /// <summary>Runs sql through EjecutarSQL and returns its rows; fails on an SQL error.</summary>
        public static object[] Sql(KRlEmple emple, string sql, params object[] valores)
        {
            object[] datos = new object[valores.Length + 1];
            datos[0] = sql;
            valores.CopyTo(datos, 1);
            int retorno = emple.EjecutarSQL(datos, out object filas, out string error);
            Assert.True(retorno == 0, error);
            return (object[])filas;
        }

        public static string Tabla()
        {
            // A t followed by a GUID's 32 hex digits gives a name unique per call. It starts with
            // a letter, so it works unquoted as a table name and also serves as a user name.
            return "t" + Guid.NewGuid().ToString("N");
        }
    }

    /// <summary>
    /// Classes marked [Collection("Servidor")] share one Servidor instance and are not run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<Servidor>
    {
    }
}
