// Reemplazo (stand-in) del servidor de aplicaciones Kactus, que no se puede tener aquí: un programa de consola
// que atiende el contrato IKNmPapswWCF por net.tcp y calcula cada respuesta sobre una base SQLite en memoria,
// creada al iniciar desde kactus.sql y compartida por todas las sesiones.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPapswBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    // El WCF de Mono solo lleva al cliente el texto de una falla sin contrato con IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPapswWCF : IKNmPapswWCF
    {
        static SqliteConnection conexion;
        string usuario;
        string empresa;

        static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "net.tcp://localhost:8701/KNmPapswWCF";
            Abrir(direccion);
            Console.WriteLine("Servidor Kactus escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(string direccion)
        {
            if (conexion == null)
            {
                conexion = new SqliteConnection("Data Source=:memory:");
                conexion.Open();
                Ejecutar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kactus.sql")), null, 0, out _);
            }
            ServiceHost host = new ServiceHost(typeof(KNmPapswWCF));
            host.AddServiceEndpoint(typeof(IKNmPapswWCF), new NetTcpBinding(SecurityMode.Transport), direccion);
            host.Open();
            return host;
        }

        #region Auxiliares

        // sql con @p1, @p2, … tomados de datos desde la posición desde.
        static SqliteCommand Comando(string sql, object[] datos, int desde)
        {
            SqliteCommand comando = new SqliteCommand(sql, conexion);
            for (int i = desde; datos != null && i < datos.Length; i++)
            {
                comando.Parameters.AddWithValue("@p" + (i - desde + 1), datos[i]);
            }
            return comando;
        }

        // Una consulta devuelve su número de filas y, en salida, sus valores fila tras fila; otra sentencia, las filas cambiadas.
        static int Ejecutar(string sql, object[] datos, int desde, out object[] salida)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = Comando(sql, datos, desde))
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    List<object> valores = new List<object>();
                    int filas = 0;
                    for (; lector.Read(); filas++)
                    {
                        for (int i = 0; i < lector.FieldCount; i++)
                        {
                            valores.Add(lector.IsDBNull(i) ? null : lector.GetValue(i));
                        }
                    }
                    salida = valores.ToArray();
                    return lector.FieldCount > 0 ? filas : lector.RecordsAffected;
                }
            }
        }

        // Las filas de sql, a lo sumo cuantas (todas con -1), en una tabla con el nombre del proveedor.
        static DataTable Tabla(string proveedor, string sql, object[] datos, int cuantas)
        {
            DataTable tabla = new DataTable(proveedor);
            lock (conexion)
            {
                using (SqliteCommand comando = Comando("select * from (" + sql + ") limit " + cuantas, datos, 0))
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    tabla.Load(lector);
                }
            }
            return tabla;
        }

        // Paquete de datos: la tabla en XML con su esquema, como byte[].
        static byte[] Paquete(DataTable tabla)
        {
            MemoryStream flujo = new MemoryStream();
            tabla.WriteXml(flujo, XmlWriteMode.WriteSchema);
            return flujo.ToArray();
        }

        #endregion

        // ************ Métodos de IAppServer ************
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable delta = new DataTable();
            delta.ReadXml(new MemoryStream((byte[])Delta));
            string columnas = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            string marcas = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => "@p" + (c.Ordinal + 1)));
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try
                {
                    Ejecutar("insert or replace into " + ProviderName + " (" + columnas + ") values (" + marcas + ")", fila.ItemArray, 0, out _);
                }
                catch (SqliteException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable tabla = Tabla(ProviderName, string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, Count);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string condicion = Convert.ToString(Data[0]);
            object[] cuenta;
            Ejecutar("select count(*) from " + ProviderName + (condicion == "" ? "" : " where " + condicion), null, 0, out cuenta);
            return cuenta[0];
        }

        public object AS_GetProviderNames()
        {
            object[] nombres;
            Ejecutar("select name from sqlite_master where type = 'table'", null, 0, out nombres);
            return string.Join(",", nombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquete(Tabla(ProviderName, "select * from " + ProviderName, null, 0));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string clave = Tabla(ProviderName, "select * from " + ProviderName, null, 0).Columns[0].ColumnName;
            return Paquete(Tabla(ProviderName, "select * from " + ProviderName + " where " + clave + " = @p1", new object[] { Row }, -1));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (!string.IsNullOrEmpty(CommandText))
            {
                Params = Ejecutar(CommandText, new object[] { Params }, 0, out _);
            }
        }

        // ************ Métodos de IKNmPapswWCF ************
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Ejecutar("select usuario, nombre from usuarios where usuario = @p1 and clave = @p2", pDataIN, 0, out pDataOUT) == 1)
            {
                usuario = (string)pDataOUT[0];
                pStError = "";
                return 0;
            }
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            object[] consulta;
            if (Ejecutar("select sql from consultas where nombre = @p1", pDataIN, 0, out consulta) == 0)
            {
                throw new FaultException("Consulta " + pDataIN[0] + " no existe");
            }
            return Ejecutar((string)consulta[0], pDataIN, 1, out pDataOUT);
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("insert into salidas values (@p1, @p2, datetime('now', 'localtime'))", new object[] { pStCodProg, usuario }, 0, out _);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                object[] ruta;
                Ejecutar("select ruta from programas where codigo = @p1", pArrPrograma, i, out ruta);
                pDataOUT[i] = ruta.Length == 0 ? "" : ruta[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            object[] id;
            Ejecutar("insert into rmt (empresa, usuario, datos) values (@p1, @p2, @p3); select last_insert_rowid()", new object[] { empresa, usuario, string.Join(";", pDataIN) }, 0, out id);
            return Convert.ToInt32(id[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pStError = "";
                return Ejecutar((string)pDataIN[0], pDataIN, 1, out pDataOUT);
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return -1;
            }
        }

        public int AprobacionPagos(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            List<object> aprobados = new List<object>();
            List<string> errores = new List<string>();
            foreach (object id in pDataIn)
            {
                if (Ejecutar("update pagos set aprobado_por = @p1 where id = @p2 and aprobado_por is null", new object[] { usuario, id }, 0, out _) == 1)
                {
                    aprobados.Add(id);
                }
                else
                {
                    errores.Add("Pago " + id + " no existe o ya está aprobado");
                }
            }
            pDataOut = aprobados.ToArray();
            pStError = string.Join("; ", errores);
            return aprobados.Count;
        }
    }
}
