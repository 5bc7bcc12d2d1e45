/*
 * Runs KNmPapsw end to end against the KactusServer host. Each test instance opens a host on a
 * free loopback port, points a KNmPapsw at it and logs in as admin, so every test starts inside a
 * session. xUnit builds a new instance for each test, but Abrir creates the static in-memory
 * database only once, so rows written by one test stay visible to later ones in the same process.
 * Helpers turn the server's byte[] XML packets back into DataTables and read stored rows through
 * EjecutarSQL. Dispose releases the client before it closes the host.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusServer;
using KNmPapswBD;
using Xunit;

namespace KNmPapswBD.Tests
{
    // Cada prueba hace lo que el anfitrión: un KNmPapsw con Set_Appserver y ProgramLogin contra el servidor de reemplazo.
    public class PruebasKNmPapsw : IDisposable
    {
        string direccion;
        ServiceHost servidor;
        KNmPapsw papsw = new KNmPapsw();

        public PruebasKNmPapsw()
        {
            // Port 0 lets the OS choose a free port; the number is read and the listener stopped
            // so that the WCF host can bind to that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            direccion = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = KNmPapswWCF.Abrir("net.tcp://" + direccion + "/KNmPapswWCF");
            papsw.Set_Appserver(direccion, "KNmPapswWCF");
            object datos;
            string error;
            // Because of this login, tests call session methods directly, and a failed login fails
            // every test in the class.
            Assert.Equal(0, papsw.ProgramLogin(new object[] { "admin", "kactus" }, out datos, out error));
        }

        public void Dispose()
        {
            papsw.Dispose();
            servidor.Close();
        }

        object[] Sql(params object[] datos)
        {
            object salida;
            string error;
            papsw.EjecutarSQL(datos, out salida, out error);
            return (object[])salida;
        }

        /// <summary>
        /// The server writes packets with WriteXml and the schema, so column names and types come
        /// back intact.
        /// </summary>
        static DataTable Leer(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])paquete));
            return tabla;
        }

        DataTable Registros(string proveedor, int cuantos, string comando, object parametros, out int leidos)
        {
            object dueno = "dueño";
            DataTable tabla = Leer(papsw.AS_GetRecords(proveedor, cuantos, out leidos, 0, comando, ref parametros, ref dueno));
            // OwnerData goes out by ref, and the test expects the client to return it unchanged.
            Assert.Equal("dueño", dueno);
            return tabla;
        }

        [Fact]
        public void ProgramLoginConClaveBuenaYMala()
        {
            object datos;
            string error;
            Assert.Equal(0, papsw.ProgramLogin(new object[] { "admin", "kactus" }, out datos, out error));
            Assert.Equal(new object[] { "admin", "Administrador" }, datos);
            Assert.Equal("", error);
            // With a wrong password no row matches, so Ejecutar returns 0, the result is 1 and the
            // output array is empty.
            Assert.Equal(1, papsw.ProgramLogin(new object[] { "admin", "mala" }, out datos, out error));
            Assert.Empty((object[])datos);
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(papsw.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ReconectaEIngresaDeNuevoCuandoElServidorSeReinicia()
        {
            // Restarting keeps the static database but drops the server session, whose usuario is
            // set only by ProgramLogin. GenerarRMT stores that user, so getting admin back means
            // the client must reconnect and log in again.
            servidor.Close();
            servidor = KNmPapswWCF.Abrir("net.tcp://" + direccion + "/KNmPapswWCF");
            Assert.Equal(new object[] { "Administrador" }, Sql("select nombre from usuarios where usuario = @p1", "admin"));
            int id = papsw.GenerarRMT(new object[] { "R" });
            Assert.Equal(new object[] { "admin" }, Sql("select usuario from rmt where id = @p1", id));
        }

        [Fact]
        public void Generic()
        {
            object salida;
            Assert.Equal(1, papsw.Generic(new object[] { "ProgramasPorCodigo", "NMP%" }, out salida));
            Assert.Equal(new object[] { "NMPAPSW", @"C:\Kactus\NmPapsw.exe" }, salida);
            // The test expects a FaultException from the server to reach the caller as a
            // COMException with the same text.
            Assert.Equal("Consulta NoHay no existe", Assert.Throws<COMException>(() => papsw.Generic(new object[] { "NoHay" }, out salida)).Message);
            // With DBNull the expected name is empty, which leaves two spaces in the message.
            Assert.Equal("Consulta  no existe", Assert.Throws<COMException>(() => papsw.Generic(DBNull.Value, out salida)).Message);
        }

        [Fact]
        public void EjecutarSQL()
        {
            object salida;
            string error;
            // For a query the server's Ejecutar returns the row count (2 here), and for the insert
            // below it returns the changed-row count (1).
            Assert.Equal(2, papsw.EjecutarSQL(new object[] { "select codigo from programas where ruta like @p1 order by codigo", @"C:\Kactus\%" }, out salida, out error));
            Assert.Equal(new object[] { "NMLIQUI", "NMPAPSW" }, salida);
            Assert.Equal(1, papsw.EjecutarSQL(new object[] { "insert into salidas values (@p1, @p2, @p3)", "NMSQL", "admin", "2026-12-01" }, out salida, out error));
            // The server catches the SqliteException and returns -1, an empty array and the SQLite
            // message.
            Assert.Equal(-1, papsw.EjecutarSQL(new object[] { "selec nada" }, out salida, out error));
            Assert.Empty((object[])salida);
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AsignaEmpresaYGenerarRMT()
        {
            papsw.AsignaEmpresa(new object[] { "EMP07" });
            int id = papsw.GenerarRMT(new object[] { "1020", "ENERO" });
            // The row holds the company from AsignaEmpresa, the logged-in user and the inputs
            // joined with ';'.
            Assert.Equal(new object[] { "EMP07", "admin", "1020;ENERO" }, Sql("select empresa, usuario, datos from rmt where id = @p1", id));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            papsw.ActualizarSalidas("NMSALIDA");
            Assert.Equal(new object[] { "admin" }, Sql("select usuario from salidas where programa = @p1", "NMSALIDA"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object salida;
            // Each code is looked up on its own. A path that is found gets ' /e:1' after a space,
            // and the unknown NMOTRO gives an empty string.
            papsw.BuscarPathProgramaArreglo(new object[] { "NMPAPSW", "NMLIQUI", "NMOTRO" }, "/e:1", "A", "admin", out salida);
            Assert.Equal(new object[] { @"C:\Kactus\NmPapsw.exe /e:1", @"C:\Kactus\NmLiqui.exe /e:1", "" }, salida);
        }

        [Fact]
        public void AprobacionPagos()
        {
            object salida;
            string error;
            // Only payments whose aprobado_por is still null are updated. Id 2 is counted and id 9
            // adds an error message, and the result is the number approved.
            Assert.Equal(1, papsw.AprobacionPagos(new object[] { 2, 9 }, out salida, out error));
            Assert.Equal(new object[] { 2 }, salida);
            Assert.Equal("Pago 9 no existe o ya está aprobado", error);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Assert.Equal("usuarios,programas,pagos,salidas,rmt,consultas", papsw.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords()
        {
            int leidos;
            // Count becomes the SQL limit, so 2 caps the rows, and an empty command text reads the
            // whole table.
            Assert.Equal(2, Registros("pagos", 2, "", "", out leidos).Rows.Count);
            Assert.Equal(2, leidos);
            DataTable tabla = Registros("programas", -1, "select ruta from programas where codigo = @p1", "NMLIQUI", out leidos);
            Assert.Equal(@"C:\Kactus\NmLiqui.exe", tabla.Rows[0]["ruta"]);
            Assert.Equal(1, leidos);
            // Count -1 means no limit in SQLite, so both programas rows come back.
            Assert.Equal(2, Registros("programas", -1, null, DBNull.Value, out leidos).Rows.Count);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            int leidos, errores;
            object dueno = "dueño";
            DataTable pagos = Registros("pagos", -1, "", "", out leidos);
            pagos.Select("id = 3")[0]["valor"] = 450000;
            pagos.Rows.Add(10, 99000);
            // Only modified row 3 and new row 10 are sent, and each is written with insert or
            // replace. The server returns null when nothing fails, which the test expects to
            // arrive as DBNull.
            Assert.Equal(DBNull.Value, papsw.AS_ApplyUpdates("pagos", Paquete(pagos), -1, out errores, ref dueno));
            Assert.Equal(0, errores);
            Assert.Equal(2, Registros("pagos", -1, "select * from pagos where valor in (450000, 99000)", "", out leidos).Rows.Count);
            // AcceptChanges was never called, so rows 3 and 10 are sent again along with 11. Only
            // 11's negative valor breaks the CHECK, which gives one error.
            pagos.Rows.Add(11, -5);
            Assert.Contains("CHECK constraint failed", (string)papsw.AS_ApplyUpdates("pagos", Paquete(pagos), -1, out errores, ref dueno));
            Assert.Equal(1, errores);
        }

        /// <summary>
        /// Unlike the server's Paquete, this one writes only changed and added rows, taken from
        /// GetChanges().
        /// </summary>
        static byte[] Paquete(DataTable tabla)
        {
            MemoryStream flujo = new MemoryStream();
            tabla.GetChanges().WriteXml(flujo, XmlWriteMode.WriteSchema);
            return flujo.ToArray();
        }

        [Fact]
        public void AS_DataRequest()
        {
            // The text in Data becomes the where clause, and SQLite returns count(*) as a 64-bit
            // integer, hence the long literals.
            Assert.Equal(1L, papsw.AS_DataRequest("programas", new object[] { "codigo = 'NMLIQUI'" }));
            Assert.Equal(2L, papsw.AS_DataRequest("programas", DBNull.Value));
        }

        [Fact]
        public void AS_GetParams()
        {
            object dueno = "dueño";
            // Limit 0 returns the columns and schema but no rows.
            DataTable campos = Leer(papsw.AS_GetParams("programas", ref dueno));
            Assert.Equal(new[] { "codigo", "ruta" }, new[] { campos.Columns[0].ColumnName, campos.Columns[1].ColumnName });
            Assert.Empty(campos.Rows);
        }

        [Fact]
        public void AS_RowRequest()
        {
            object dueno = "dueño";
            // The key is the table's first column, codigo, which is compared with the given row
            // value.
            DataTable fila = Leer(papsw.AS_RowRequest("programas", "NMLIQUI", 0, ref dueno));
            Assert.Equal(@"C:\Kactus\NmLiqui.exe", ((DataRow)Assert.Single(fila.Rows))["ruta"]);
        }

        [Fact]
        public void AS_Execute()
        {
            object parametros = 1;
            object dueno = "dueño";
            // The server writes the changed-row count back into Params, so one updated payment
            // leaves it at 1.
            papsw.AS_Execute("pagos", "update pagos set valor = valor + 1 where id = @p1", ref parametros, ref dueno);
            Assert.Equal(1, parametros);
        }
    }
}
