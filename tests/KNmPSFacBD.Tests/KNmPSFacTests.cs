/*
 * Runs KNmPSFac against the WCF server class, which is hosted in this same process on a free
 * loopback port and accepts admin with password secreto. xUnit builds one Servidor fixture for the
 * whole class, and the server keeps a single in-memory database for the process, so tables made by
 * one test stay for the others and each test uses its own table names. Results arrive either as
 * arrays of rows, each an array of column values, or as XML strings with a schema, which Leer
 * turns back into a DataTable. Server faults are expected to reach the caller as a COMException
 * that carries the server's text.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPSFacBD;
using Xunit;

namespace KNmPSFacBD.Tests
{
    public class Servidor : IDisposable
    {
        public readonly int Puerto;
        public ServiceHost Host;

        public Servidor()
        {
            // Binding port 0 lets the system pick a free loopback port, and the listener is
            // stopped at once so that the service host can open that port itself.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Host = KNmPSFacWCF.Servidor.Iniciar(Puerto, "admin", "secreto");
        }

        /// <summary>
        /// Closing the host drops every open session, so a client that was logged in has to log in
        /// again. Iniciar keeps the database because it creates one only while none exists, so only
        /// the accepted password changes.
        /// </summary>
        public void Reiniciar(string clave)
        {
            Host.Close();
            Host = KNmPSFacWCF.Servidor.Iniciar(Puerto, "admin", clave);
        }

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KNmPSFacTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KNmPSFacTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        KNmPSFac Conectar()
        {
            KNmPSFac fac = new KNmPSFac();
            fac.Set_Appserver("localhost:" + servidor.Puerto, "KNmPSFacWCF");
            return fac;
        }

        /// <summary>
        /// Fails the test at once if login does not return 0.
        /// </summary>
        KNmPSFac Ingresar()
        {
            KNmPSFac fac = Conectar();
            object datos;
            string error;
            Assert.Equal(0, fac.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
            return fac;
        }

        /// <summary>
        /// The first element of sql is the statement, and the rest fill its ? marks in order.
        /// </summary>
        static object[] Ejecutar(KNmPSFac fac, params object[] sql)
        {
            object datos;
            string error;
            Assert.Equal(0, fac.EjecutarSQL(sql, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// Reads a package that the server wrote with WriteXml and its schema, so column names and
        /// types come back.
        /// </summary>
        static DataTable Leer(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader((string)paquete));
            return tabla;
        }

        [Fact]
        public void ProgramLogin_AcceptsTheRightPasswordOnly()
        {
            using (KNmPSFac fac = Conectar())
            {
                object datos;
                string error;
                // A wrong password gives 1 and the server's message, and the same client can still
                // log in afterwards.
                Assert.Equal(1, fac.ProgramLogin(new object[] { "admin", "mala" }, out datos, out error));
                Assert.Equal("Usuario o clave no validos", error);
                Assert.Equal(0, fac.ProgramLogin(new object[] { "admin", "secreto" }, out datos, out error));
                Assert.Equal(new object[] { "admin" }, datos);
            }
        }

        [Fact]
        public void CallBeforeLogin_ThrowsTheServersMessage()
        {
            using (KNmPSFac fac = Conectar())
            {
                // Before ProgramLogin, the server refuses calls that check the session, and the
                // fault's text is expected unchanged in the COMException.
                COMException ex = Assert.Throws<COMException>(() => fac.BuscarFechaServidor());
                Assert.Equal("Debe ingresar al sistema", ex.Message);
            }
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrTheError()
        {
            using (KNmPSFac fac = Ingresar())
            {
                Ejecutar(fac, "CREATE TABLE CLIENTES (ID INTEGER, NOMBRE TEXT)");
                Ejecutar(fac, "INSERT INTO CLIENTES VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis");
                object[] filas = Ejecutar(fac, "SELECT NOMBRE FROM CLIENTES WHERE ID = ?", 2);
                Assert.Equal(new object[] { new object[] { "Luis" } }, filas);

                object datos;
                string error;
                // Here SQL errors are not thrown: the return is 1 and error holds the SQLite
                // message.
                Assert.Equal(1, fac.EjecutarSQL(new object[] { "SELECT * FROM NINGUNA" }, out datos, out error));
                Assert.Contains("no such table: NINGUNA", error);
            }
        }

        [Fact]
        public void Generic_ReturnsRowsAndCountAndSendsDBNullAsEmpty()
        {
            using (KNmPSFac fac = Ingresar())
            {
                object datos;
                // The return is the row count, here 2, and the rows themselves come through datos.
                Assert.Equal(2, fac.Generic(new object[] { "SELECT ? UNION SELECT ?", "a", "b" }, out datos));
                Assert.Equal(new object[] { new object[] { "a" }, new object[] { "b" } }, datos);
                // DBNull in place of an array should reach the server as empty input. The server's
                // Generic does not catch SQL errors, so the failure comes back as an exception
                // rather than as a return code.
                COMException ex = Assert.Throws<COMException>(() => fac.Generic(DBNull.Value, out datos));
                Assert.Equal("Empty SQL statement", ex.Message);
            }
        }

        [Fact]
        public void Midas_AppliesFindsAndChangesRecords()
        {
            using (KNmPSFac fac = Ingresar())
            {
                // Because CODIGO is declared INTEGER PRIMARY KEY, it is the rowid, so the row and
                // data requests below can find records by code.
                Ejecutar(fac, "CREATE TABLE ARTICULOS (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)");
                DataTable delta = new DataTable("ARTICULOS");
                delta.Columns.Add("CODIGO", typeof(long));
                delta.Columns.Add("NOMBRE", typeof(string));
                delta.Rows.Add(1L, "Lapiz");
                delta.Rows.Add(2L, "Papel");
                delta.Rows.Add(3L, "Tinta");
                StringWriter xml = new StringWriter();
                delta.WriteXml(xml, XmlWriteMode.WriteSchema);
                object owner = null;
                int errores;
                // The server answers null when no row failed, and the client is expected to hand
                // that back as DBNull.Value.
                Assert.Equal(DBNull.Value, fac.AS_ApplyUpdates("ARTICULOS", xml.ToString(), -1, out errores, ref owner));
                Assert.Equal(0, errores);

                Assert.NotEmpty(Leer(fac.AS_GetProviderNames()).Select("name = 'ARTICULOS'"));
                DataTable columnas = Leer(fac.AS_GetParams("ARTICULOS", ref owner));
                // table_info lists columns in declaration order, so rows 0 and 1 are CODIGO and
                // NOMBRE.
                Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, new[] { columnas.Rows[0]["name"], columnas.Rows[1]["name"] });

                int leidos;
                object parametros = DBNull.Value;
                // Count 2 with 3 stored rows makes the server remove rows from index 2 on, which
                // leaves 2. A null CommandText has to arrive as empty text, because only then does
                // the server read the whole table.
                DataTable registros = Leer(fac.AS_GetRecords("ARTICULOS", 2, out leidos, 0, null, ref parametros, ref owner));
                Assert.Equal(2, leidos);
                Assert.Equal(2, registros.Rows.Count);
                parametros = new object[] { 3 };
                // Count -1 keeps every row, the single parameter 3 selects Tinta, and Params is
                // expected back as an empty string.
                registros = Leer(fac.AS_GetRecords("ARTICULOS", -1, out leidos, 0, "SELECT NOMBRE FROM ARTICULOS WHERE CODIGO = ?", ref parametros, ref owner));
                Assert.Equal("Tinta", registros.Rows[0]["NOMBRE"]);
                Assert.Equal("", parametros);

                Assert.Equal("Papel", Leer(fac.AS_RowRequest("ARTICULOS", 2, 0, ref owner)).Rows[0]["NOMBRE"]);
                // Codes 1 and 3 match two rowids, while DBNull stands for an empty list and
                // matches none.
                Assert.Equal(2, Leer(fac.AS_DataRequest("ARTICULOS", new object[] { 1, 3 })).Rows.Count);
                Assert.Equal(0, Leer(fac.AS_DataRequest("ARTICULOS", DBNull.Value)).Rows.Count);

                // This is a single value, not an array, so the server wraps it as the only
                // parameter and the update hits code 1.
                parametros = 1;
                fac.AS_Execute("ARTICULOS", "UPDATE ARTICULOS SET NOMBRE = 'Lapicero' WHERE CODIGO = ?", ref parametros, ref owner);
                Assert.Equal("Lapicero", Leer(fac.AS_RowRequest("ARTICULOS", 1, 0, ref owner)).Rows[0]["NOMBRE"]);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            using (KNmPSFac fac = Ingresar())
            {
                // The server and the test share one clock, so a minute either way covers the round
                // trip.
                Assert.InRange(fac.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void SalidasAndRMT_AreWrittenForTheSessionsCompany()
        {
            using (KNmPSFac fac = Ingresar())
            {
                // The company is kept in the session, and the next two calls write it together
                // with the user.
                fac.AsignaEmpresa(new object[] { "EMP9" });
                fac.ActualizarSalidas("NOMINA");
                Assert.Equal(new object[] { new object[] { "admin", "EMP9" } },
                    Ejecutar(fac, "SELECT USUARIO, EMPRESA FROM SALIDAS WHERE PROGRAMA = 'NOMINA'"));
                // The server joins the values with | into A|7 and returns the new rowid, which the
                // query below uses to find that row.
                int id = fac.GenerarRMT(new object[] { "A", 7 });
                Assert.Equal(new object[] { new object[] { "admin", "EMP9", "A|7" } },
                    Ejecutar(fac, "SELECT USUARIO, EMPRESA, DATOS FROM RMT WHERE rowid = ?", id));
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPathsWithParams()
        {
            using (KNmPSFac fac = Ingresar())
            {
                Ejecutar(fac, "INSERT INTO PROGRAMAS VALUES ('NM', '/kactus/nm.exe')");
                object rutas;
                fac.BuscarPathProgramaArreglo(new object[] { "NM", "XX" }, "-e 1", "A", "admin", out rutas);
                // Params are added after one space to each path found, and a code that has no row
                // in PROGRAMAS gives empty text.
                Assert.Equal(new object[] { "/kactus/nm.exe -e 1", "" }, rutas);
            }
        }

        [Fact]
        public void LostServer_LogsInAgainOrThrowsTheServersText()
        {
            using (KNmPSFac fac = Ingresar())
            {
                Ejecutar(fac, "CREATE TABLE TURNOS (NOMBRE TEXT)");
                Ejecutar(fac, "INSERT INTO TURNOS VALUES ('Noche')");
                object owner = null, parametros = DBNull.Value;
                int leidos;
                try
                {
                    // After a restart with the same password the old session is gone, so the read
                    // is expected to succeed by logging in again with the stored user and
                    // password.
                    servidor.Reiniciar("secreto");
                    Assert.Equal("Noche", Leer(fac.AS_GetRecords("TURNOS", -1, out leidos, 0, "", ref parametros, ref owner)).Rows[0][0]);

                    // With the password changed, that new login fails, and its message reaches the
                    // caller as the exception.
                    servidor.Reiniciar("otra");
                    COMException ex = Assert.Throws<COMException>(() => fac.AS_GetRecords("TURNOS", -1, out leidos, 0, "", ref parametros, ref owner));
                    Assert.Equal("Usuario o clave no validos", ex.Message);
                }
                finally
                {
                    // Restores the fixture's password so that tests which run later can still log
                    // in.
                    servidor.Reiniciar("secreto");
                }
            }
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmPSFac fac = Ingresar();
            fac.Dispose();
            // Dispose closes the channel, so any later call fails.
            Assert.Throws<COMException>(() => fac.BuscarFechaServidor());
        }
    }
}
