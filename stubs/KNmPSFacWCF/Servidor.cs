// Stand-in of the Kactus application server: hosts IKNmPSFacWCF and computes each answer from
// what it is sent, over one in-memory SQLite database shared by all sessions of the process.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPSFacBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPSFacWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmPSFacWCF
    {
        static SqliteConnection db;
        static string g_usuario, g_clave;
        string usuario;
        object empresa;

        // mono KNmPSFacWCF.exe PORT USER PASSWORD
        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("KNmPSFacWCF escuchando en net.tcp://localhost:" + args[0] + "/KNmPSFacWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto, string usuario, string clave)
        {
            g_usuario = usuario;
            g_clave = clave;
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Ejecutar("CREATE TABLE PROGRAMAS (CODIGO TEXT PRIMARY KEY, RUTA TEXT);" +
                    "CREATE TABLE SALIDAS (PROGRAMA TEXT, USUARIO TEXT, EMPRESA TEXT, FECHA DATETIME);" +
                    "CREATE TABLE RMT (USUARIO TEXT, EMPRESA TEXT, DATOS TEXT, FECHA DATETIME)", new object[0]);
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmPSFacWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/KNmPSFacWCF");
            host.Open();
            return host;
        }

        static DataTable Ejecutar(string sql, IEnumerable<object> args)
        {
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (object arg in args)
                        cmd.Parameters.Add(new SqliteParameter { Value = arg });
                    DataTable tabla = new DataTable("Datos");
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                        tabla.Load(lector);
                    return tabla;
                }
            }
        }

        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Debe ingresar al sistema");
        }

        DataTable Consultar(string sql, params object[] args)
        {
            Sesion();
            return Ejecutar(sql, args);
        }

        static object[] Filas(DataTable tabla)
        {
            return tabla.Rows.Cast<DataRow>()
                .Select(fila => (object)fila.ItemArray.Select(v => v is DBNull ? null : v).ToArray()).ToArray();
        }

        static string Paquete(DataTable tabla)
        {
            StringWriter xml = new StringWriter();
            tabla.WriteXml(xml, XmlWriteMode.WriteSchema);
            return xml.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (Equals(pDataIN[0], g_usuario) && Equals(pDataIN[1], g_clave))
            {
                usuario = g_usuario;
                pDataOUT = new object[] { usuario };
                return 0;
            }
            pStError = "Usuario o clave no validos";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Filas(Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()));
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Filas(Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()));
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("INSERT INTO SALIDAS VALUES (?, ?, ?, ?)", pStCodProg, usuario, empresa, DateTime.Now);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            DataTable id = Consultar("INSERT INTO RMT VALUES (?, ?, ?, ?); SELECT last_insert_rowid()",
                usuario, empresa, string.Join("|", pDataIN), DateTime.Now);
            return Convert.ToInt32(id.Rows[0][0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa =>
            {
                DataTable ruta = Consultar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", programa);
                if (ruta.Rows.Count == 0)
                    return "";
                return (object)(ruta.Rows[0][0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams));
            }).ToArray();
        }

        public object AS_GetProviderNames()
        {
            return Paquete(Consultar("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable tabla = CommandText != "" ? Consultar(CommandText, Params) : Consultar("SELECT * FROM " + ProviderName);
            while (Count >= 0 && tabla.Rows.Count > Count)
                tabla.Rows.RemoveAt(Count);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            string columnas = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            string valores = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => "?"));
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Consultar("INSERT OR REPLACE INTO " + ProviderName + " (" + columnas + ") VALUES (" + valores + ")", fila.ItemArray);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquete(Consultar("PRAGMA table_info(" + ProviderName + ")"));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Paquete(Consultar("SELECT * FROM " + ProviderName + " WHERE rowid = ?", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Paquete(Consultar("SELECT * FROM " + ProviderName + " WHERE rowid IN (" +
                string.Join(", ", Data.Select(d => "?")) + ")", Data));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Params == null ? new object[0] : new[] { Params });
        }
    }
}
