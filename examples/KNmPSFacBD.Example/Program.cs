/*
 * Logs in to the server named by the first two arguments, prints the server's date, then runs each
 * further argument as SQL and prints either its error or each row's values joined by " | ".
 */
using System;
using System.Linq;
using KNmPSFacBD;

// The COM client's part: mono KNmPSFacBD.Example.exe HOST:PORT SERVICE USER PASSWORD [SQL ...]
class Program
{
    static void Main(string[] args)
    {
        KNmPSFac fac = new KNmPSFac();
        fac.Set_Appserver(args[0], args[1]);
        object datos;
        string error;
        // A return of 1 means the call failed, and error then holds the reason.
        if (fac.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
        {
            Console.WriteLine(error);
            return;
        }
        Console.WriteLine("Fecha del servidor: " + fac.BuscarFechaServidor());
        foreach (string sql in args.Skip(4))
        {
            if (fac.EjecutarSQL(new object[] { sql }, out datos, out error) == 1)
                Console.WriteLine(error);
            else
                foreach (object[] fila in (object[])datos)
                    Console.WriteLine(string.Join(" | ", fila));
        }
        fac.Dispose();
    }
}
