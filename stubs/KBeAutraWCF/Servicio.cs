// Stand-in for the application server's service: one instance a session, answering each
// operation of IKBeAutraWCF from what the caller sent, on the session database's SQLite file.
namespace KBeAutraWCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Data.Sqlite;
    using KBeAutraBD.ServiceReference;

    public class Servicio : IKBeAutraWCF, IDisposable
    {
        private readonly SqliteConnection conexion;
        private readonly string baseDatos;
        private readonly IDictionary<string, string> usuarios;
        private object empresa;

        public Servicio(string archivo, string baseDatos, IDictionary<string, string> usuarios)
        {
            this.baseDatos = baseDatos;
            this.usuarios = usuarios;
            conexion = new SqliteConnection("Data Source=" + archivo);
            conexion.Open();
            Comando("create table if not exists salidas (programa, usuario, empresa, fecha);" +
                    "create table if not exists rmt (trabajador, usuario, empresa);" +
                    "create table if not exists vistas (programa, vista)").ExecuteNonQuery();
        }

        /// <summary>
        /// The user of the login that succeeded in this session, or null.
        /// </summary>
        public string Usuario { get; private set; }

        public void Dispose()
        {
            conexion.Dispose();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN[0] as string;
            if (usuario != null && usuarios.TryGetValue(usuario, out string clave) && Equals(clave, pDataIN[1]))
            {
                Usuario = usuario;
                pDataOUT = new object[] { usuario, baseDatos };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Filas(Comando((string)pDataIN[0], pDataIN.Skip(1).ToArray()), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText;
            object[] filas = Filas(Comando(sql, Params), Count);
            RecsOut = filas.Length;
            return filas;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Comando(CommandText, Params as object[] ?? new[] { Params }).ExecuteNonQuery();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var fallidas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                string valores = string.Join(", ", fila.Select((v, i) => "@p" + i));
                try { Comando("insert into " + ProviderName + " values (" + valores + ")", fila).ExecuteNonQuery(); }
                catch (SqliteException) { fallidas.Add(fila); }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Primeros(Comando("select name from sqlite_master where type = 'table' order by name")));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string sql = "select * from " + ProviderName + " where " + Columnas(ProviderName)[0] + " = @p0";
            return Filas(Comando(sql, Row), 1).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Comando("insert into salidas values (@p0, @p1, @p2, @p3)", pStCodProg, Usuario, empresa, DateTime.Now).ExecuteNonQuery();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Comando("insert into rmt values (@p0, @p1, @p2)", pDataIN[0], Usuario, empresa).ExecuteNonQuery();
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Filas(Comando("select * from vistas where programa = @p0", pArrPrograma[0]), -1);
        }

        private object[] Columnas(string tabla)
        {
            return Primeros(Comando("select name from pragma_table_info(@p0)", tabla));
        }

        private static object[] Primeros(SqliteCommand comando)
        {
            return Filas(comando, -1).Select(f => ((object[])f)[0]).ToArray();
        }

        /// <summary>
        /// A command on the session's connection, element i of valores bound as @p{i}.
        /// </summary>
        private SqliteCommand Comando(string sql, params object[] valores)
        {
            SqliteCommand comando = conexion.CreateCommand();
            comando.CommandText = sql;
            for (int i = 0; i < (valores?.Length ?? 0); i++)
            {
                comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
            }
            return comando;
        }

        /// <summary>
        /// The rows of the command, each an object[] of its values (NULL as null), at most maximo
        /// of them when maximo is 0 or more.
        /// </summary>
        private static object[] Filas(SqliteCommand comando, int maximo)
        {
            var filas = new List<object>();
            using (comando)
            using (SqliteDataReader reader = comando.ExecuteReader())
            {
                while ((maximo < 0 || filas.Count < maximo) && reader.Read())
                {
                    var fila = new object[reader.FieldCount];
                    reader.GetValues(fila);
                    filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                }
            }
            return filas.ToArray();
        }
    }
}
