/*
 * Tests of the KBeAutra client against a Servidor that listens on a free loopback port and keeps
 * its data in a temporary folder. xUnit builds a new instance for each test, so each test gets its
 * own folder, port, server and client, and Dispose tears them down. Data operations need a
 * session, so most tests call Login first; the Sql helper then sets up tables and checks the
 * results. Reiniciar swaps in a new server on the same port and folder: stored data survives the
 * restart, but the open session does not.
 */
namespace KBeAutraBD.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KBeAutraWCF;
    using Microsoft.Data.Sqlite;
    using Xunit;

    /// <summary>
    /// Each operation of KBeAutra, through the WCF channel, against the stand-in application server.
    /// </summary>
    public class KBeAutraTests : IDisposable
    {
        /// <summary>
        /// Text that the timeout and lost-session failures end with; the tests check only the
        /// ending, so any prefix is accepted.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The database file nomina.db sits in this folder, and the lock test opens it directly.
        /// </summary>
        private readonly string carpeta = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// The only user and password pair; it is passed to every restarted server too, so logging
        /// in again still works.
        /// </summary>
        private readonly Dictionary<string, string> usuarios = new Dictionary<string, string> { ["ana"] = "clave" };
        /// <summary>
        /// Kept so that Reiniciar binds the same address the client was set to, and the client
        /// needs no new Set_Appserver call.
        /// </summary>
        private readonly int puerto;
        private Servidor servidor;
        private readonly KBeAutra kbe = new KBeAutra();

        public KBeAutraTests()
        {
            // Binding port 0 makes the OS choose a free port; the listener is then stopped so
            // Servidor can bind it.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = new Servidor(puerto, carpeta, usuarios);
            servidor.Start();
            // "nomina" comes back as the second item of the ProgramLogin result.
            kbe.Set_Appserver("127.0.0.1:" + puerto, "nomina");
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted.
            servidor.Stop();
            Directory.Delete(carpeta, true);
        }

        /// <summary>
        /// The same folder is reused, so tables created before a restart are still there
        /// afterwards.
        /// </summary>
        private void Reiniciar()
        {
            servidor.Stop();
            servidor = new Servidor(puerto, carpeta, usuarios);
            servidor.Start();
        }

        private void Login()
        {
            // The result must be 0; both outputs are discarded.
            Assert.Equal(0, kbe.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
        }

        private object[] Sql(string sql, params object[] valores)
        {
            var entrada = new List<object> { sql };
            entrada.AddRange(valores);
            Assert.Equal(0, kbe.EjecutarSQL(entrada.ToArray(), out object salida, out string error));
            Assert.Equal("", error);
            return (object[])salida;
        }

        [Fact]
        public void ProgramLogin_AcceptsTheGivenPairAndRefusesAWrongPassword()
        {
            // A refused login gives result 1, the server's message and an empty output array.
            Assert.Equal(1, kbe.ProgramLogin(new object[] { "ana", "mala" }, out object salida, out string error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Empty((object[])salida);

            Assert.Equal(0, kbe.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana", "nomina" }, (object[])salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void OperationBeforeLogin_ReachesTheCallerAsCOMExceptionWithTheServerText()
        {
            // An error raised by the server reaches the caller as a COMException whose message is
            // the server's text.
            var ex = Assert.Throws<COMException>(() => kbe.Generic(new object[] { 1 }, out _));
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            DateTime antes = DateTime.Now;
            DateTime fecha = kbe.BuscarFechaServidor();
            // The server date must fall within one second of the local clock on either side.
            Assert.InRange(fecha, antes.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void AS_GetRecords_RunsTheCommandWithAScalarParamOrTheProviderTableUpToCount()
        {
            Login();
            Sql("create table personas (id, nombre)");
            Sql("insert into personas values (1, 'Luis'), (2, 'Marta'), (3, 'Eva')");
            // The scalar 2L is bound to @p0.
            object parametros = 2L, owner = null;

            // Count -1 sets no limit: ids 2 and 3 match, so recs is 2 and the first row is Marta.
            // The params value comes back as an empty string.
            var filas = (object[])kbe.AS_GetRecords("", -1, out int recs, 0, "select nombre from personas where id >= @p0", ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(new object[] { "Marta" }, (object[])filas[0]);
            Assert.Equal("", parametros);

            parametros = DBNull.Value;
            // With DBNull params and no command, the provider table personas is read whole. Count
            // 2 cuts its 3 rows to 2, and each row holds every column, with id as a long.
            filas = (object[])kbe.AS_GetRecords("personas", 2, out recs, 0, null, ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(new object[] { 1L, "Luis" }, (object[])filas[0]);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsTheDeltaAndCountsTheFailedRows()
        {
            Login();
            Sql("create table cargos (codigo primary key, nombre)");
            object owner = null;

            // A delta is an array of rows. When every row succeeds, the result is DBNull and the
            // error count is 0.
            object resultado = kbe.AS_ApplyUpdates("cargos", new object[] { new object[] { 1L, "Jefe" } }, -1, out int errores, ref owner);
            Assert.Equal(DBNull.Value, resultado);
            Assert.Equal(0, errores);

            var fallida = new object[] { 1L, "Otro" };
            // The row with key 1 clashes with the existing primary key, so only it fails. errores
            // is 1, the result holds just that row, and the table ends with 2 rows.
            resultado = kbe.AS_ApplyUpdates("cargos", new object[] { new object[] { 2L, "Auxiliar" }, fallida }, -1, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { fallida }, (object[])resultado);
            Assert.Equal(2, Sql("select * from cargos").Length);

            // A delta that times out while the server waits on a lock is not sent again.
            using (var bloqueo = new SqliteConnection("Data Source=" + Path.Combine(carpeta, "nomina.db")))
            {
                bloqueo.Open();
                // An exclusive transaction on the same file blocks the server's writes until this
                // connection is disposed.
                new SqliteCommand("begin exclusive", bloqueo).ExecuteNonQuery();
                // The client's private channel field "com" is read by reflection so its timeout
                // can be cut to one second. Renaming that field breaks this line.
                var canal = (IContextChannel)typeof(KBeAutra).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kbe);
                canal.OperationTimeout = TimeSpan.FromSeconds(1);
                var ex = Assert.Throws<COMException>(() => kbe.AS_ApplyUpdates("cargos", new object[] { new object[] { 3L, "Gerente" } }, -1, out errores, ref owner));
                Assert.EndsWith(Inactividad, ex.Message);
            }
        }

        [Fact]
        public void AS_Execute_RunsTheCommandAndReturnsTheRowsChanged()
        {
            Login();
            Sql("create table t (a)");
            Sql("insert into t values (1), (2), (3)");
            object parametros = 2L, owner = null;
            // The rows changed are returned through owner: a >= 2 deletes 2 of the 3 rows.
            kbe.AS_Execute("t", "delete from t where a >= @p0", ref parametros, ref owner);
            Assert.Equal(2, owner);
            Assert.Single(Sql("select * from t"));
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_AS_RowRequest_DescribeTheTables()
        {
            Login();
            Sql("create table areas (codigo, nombre)");
            Sql("insert into areas values ('A1', 'Ventas'), ('A2', 'Compras')");
            object owner = null;

            // Names are comma-separated in alphabetical order. rmt, salidas and vistas exist in a
            // fresh database, since no test creates them.
            Assert.Equal("areas,rmt,salidas,vistas", kbe.AS_GetProviderNames());
            // For a table, AS_GetParams returns its column names.
            Assert.Equal(new object[] { "codigo", "nombre" }, (object[])kbe.AS_GetParams("areas", ref owner));
            // The row is found by its first column; a key with no match gives null.
            Assert.Equal(new object[] { "A2", "Compras" }, (object[])kbe.AS_RowRequest("areas", "A2", 0, ref owner));
            Assert.Null(kbe.AS_RowRequest("areas", "A9", 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsOneEmptyString()
        {
            Login();
            // DBNull is sent as a single empty string, while an array is sent unchanged.
            Assert.Equal(new object[] { "" }, (object[])kbe.AS_DataRequest("p", DBNull.Value));
            Assert.Equal(new object[] { 1, "x" }, (object[])kbe.AS_DataRequest("p", new object[] { 1, "x" }));
        }

        [Fact]
        public void Generic_ReturnsTheDataAndItsLength()
        {
            Login();
            // The return value is the element count, here 2.
            Assert.Equal(2, kbe.Generic(new object[] { "a", 5 }, out object salida));
            Assert.Equal(new object[] { "a", 5 }, (object[])salida);
        }

        [Fact]
        public void ActualizarSalidas_And_GenerarRMT_RecordTheUserAndTheAssignedCompany()
        {
            Login();
            // The company has to be assigned before ActualizarSalidas and GenerarRMT, which record
            // it together with the logged-in user.
            kbe.AsignaEmpresa(new object[] { "E01", "Empresa uno" });
            kbe.ActualizarSalidas("NOM001");
            Assert.Equal(0, kbe.GenerarRMT(new object[] { 77L, "Pedro" }));

            var salida = (object[])Sql("select programa, usuario, empresa from salidas")[0];
            Assert.Equal(new object[] { "NOM001", "ana", "E01" }, salida);
            Assert.Equal(new object[] { 77L, "ana", "E01" }, (object[])Sql("select * from rmt")[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsTheViewsOfTheProgram()
        {
            Login();
            // The same @p0 value fills both rows; the 'OTRO' row must not come back.
            Sql("insert into vistas values (@p0, 'v1'), (@p0, 'v2'), ('OTRO', 'v3')", "NOM001");
            kbe.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "A", "ana", out object salida);
            Assert.Equal(2, ((object[])salida).Length);
            Assert.Equal(new object[] { "NOM001", "v2" }, (object[])((object[])salida)[1]);
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheSQLiteErrorAsResultOne()
        {
            Login();
            // Unlike the Sql helper, this call expects failure: SQLite's message comes back in
            // error with result 1 and an empty output, and nothing is thrown.
            Assert.Equal(1, kbe.EjecutarSQL(new object[] { "select * from nada" }, out object salida, out string error));
            Assert.Contains("no such table: nada", error);
            Assert.Empty((object[])salida);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            // After Dispose, every call fails with a COMException.
            kbe.Dispose();
            Assert.Throws<COMException>(() => kbe.Generic(new object[] { 1 }, out _));
        }

        [Fact]
        public void AfterTheServerRestarts_ReadsLogInAgainButGenericDoesNot()
        {
            Login();
            Sql("create table t (a)");
            Sql("insert into t values (1)");

            Reiniciar();
            object parametros = null, owner = null;
            // After a restart, AS_GetRecords and EjecutarSQL still succeed because the client logs
            // in again on its own. Generic does not, and fails with the inactivity text.
            Assert.Single((object[])kbe.AS_GetRecords("t", -1, out _, 0, "", ref parametros, ref owner));

            Reiniciar();
            Assert.Single(Sql("select * from t"));

            Reiniciar();
            var ex = Assert.Throws<COMException>(() => kbe.Generic(new object[] { 1 }, out _));
            Assert.EndsWith(Inactividad, ex.Message);
        }
    }
}
