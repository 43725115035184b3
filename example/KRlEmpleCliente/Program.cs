// Does the desktop client's part: creates KRlEmple, points it at the application server, logs in,
// asks the server's date and runs one SQL statement.
// dotnet run --project example/KRlEmpleCliente -- HOST PORT USER [SQL]
using System;

using KRlEmpleBD;

KRlEmple emple = new KRlEmple();
emple.Set_Appserver(args[0], args[1]);

int retorno = emple.ProgramLogin(new object[] { args[2] }, out object datosLogin, out string error);
Console.WriteLine("ProgramLogin: " + retorno + " " + error);
if (retorno != 0)
{
    emple.Dispose();
    return 1;
}
Console.WriteLine("BuscarFechaServidor: " + emple.BuscarFechaServidor());

if (args.Length > 3)
{
    if (emple.EjecutarSQL(new object[] { args[3] }, out object filas, out error) == 0)
    {
        foreach (object[] fila in (object[])filas)
        {
            Console.WriteLine(string.Join("\t", fila));
        }
    }
    else
    {
        Console.WriteLine(error);
    }
}
emple.Dispose();
return 0;
