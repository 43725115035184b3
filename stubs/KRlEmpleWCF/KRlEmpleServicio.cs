// Stand-in for the application server: answers every operation of IKRlEmpleWCF from one
// in-memory SQLite database shared by all sessions. A session must log in before anything else.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using KRlEmpleBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KRlEmpleWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KRlEmpleServicio : IKRlEmpleWCF
    {
        static readonly SqliteConnection db = Abrir();

        /// <summary>The user of this session's login; null until ProgramLogin accepts one.</summary>
        string usuario;

        static SqliteConnection Abrir()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (SqliteCommand cmd = new SqliteCommand(
                "CREATE TABLE Llamadas (usuario TEXT, operacion TEXT, argumentos TEXT)", conexion))
            {
                cmd.ExecuteNonQuery();
            }
            return conexion;
        }

        void Verificar()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesion no ha iniciado: ingrese nuevamente");
            }
        }

        /// <summary>Runs sql with its values bound in order to its ? placeholders; returns its rows.</summary>
        static object[] Consultar(string sql, IEnumerable<object> valores)
        {
            List<object> filas = new List<object>();
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (object valor in valores ?? new object[0])
                    {
                        cmd.Parameters.Add(new SqliteParameter { Value = valor });
                    }
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                }
            }
            return filas.ToArray();
        }

        /// <summary>The first column of the rows of sql.</summary>
        static object[] PrimeraColumna(string sql, params object[] valores)
        {
            return Consultar(sql, valores).Select(f => ((object[])f)[0]).ToArray();
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        void Registrar(string operacion, IEnumerable<object> argumentos)
        {
            Consultar("INSERT INTO Llamadas VALUES (?, ?, ?)",
                new object[] { usuario, operacion, string.Join("|", argumentos) });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (nombre == "")
            {
                pDataOUT = new object[0];
                pStError = "Debe indicar el usuario";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException exc)
            {
                pDataOUT = new object[0];
                pStError = exc.Message;
                return 1;
            }
        }

        public int LocalQuery(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return EjecutarSQL(pDataIn, out pDataOut, out pStError);
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            return string.Join(",", PrimeraColumna("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            return PrimeraColumna("SELECT name FROM pragma_table_info(?) ORDER BY cid", ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            string sql = CommandText != "" ? CommandText : "SELECT * FROM " + Tabla(ProviderName);
            object[] filas = Consultar(sql, Params);
            if (Count != -1)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            Verificar();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("INSERT INTO " + Tabla(ProviderName) + " VALUES ("
                        + string.Join(", ", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException exc)
                {
                    errores.Add(exc.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            object[] columnas = PrimeraColumna("SELECT name FROM pragma_table_info(?) WHERE cid = 0", ProviderName);
            if (columnas.Length == 0)
            {
                return null;
            }
            string columna = (string)columnas[0];
            object[] filas = Consultar("SELECT * FROM " + Tabla(ProviderName) + " WHERE " + Tabla(columna) + " = ?",
                new object[] { Row });
            return filas.FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            Consultar(CommandText, Params as object[]);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Registrar("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            Registrar("BuscarPathProgramaArreglo", pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }));
            pDataOUT = pArrPrograma.Select(codigo => (object)(pStParams + "\\" + codigo + ".exe")).ToArray();
        }
    }
}
