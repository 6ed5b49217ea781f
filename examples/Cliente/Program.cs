// Does the desktop client's part: creates KBeAutra as the COM client would, logs in, and prints
// the server's date, its tables and, with a table name, that table's rows.
// dotnet run --project examples/Cliente -- <server host:port> <database> <user> <password> [<table>]
namespace Cliente
{
    using System;
    using System.Linq;
    using KBeAutraBD;

    public static class Program
    {
        public static int Main(string[] args)
        {
            var kbe = new KBeAutra();
            kbe.Set_Appserver(args[0], args[1]);
            int resultado = kbe.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
            Console.WriteLine("ProgramLogin: " + resultado);
            if (resultado == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + kbe.BuscarFechaServidor());
            Console.WriteLine("Tablas: " + kbe.AS_GetProviderNames());
            if (args.Length > 4)
            {
                object parametros = DBNull.Value, owner = null;
                foreach (object[] fila in (object[])kbe.AS_GetRecords(args[4], -1, out _, 0, "", ref parametros, ref owner))
                {
                    Console.WriteLine(string.Join(" | ", fila.Select(v => v ?? "NULL")));
                }
            }
            kbe.Dispose();
            return 0;
        }
    }
}
