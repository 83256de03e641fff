using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using Xunit;

namespace KPePargeBD.Tests
{
    /// <summary>
    /// Each test gets its own server on a fresh port and captures console output to check what the
    /// server logged.
    /// </summary>
    public class KPePargeTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;
        private readonly StringWriter consola = new StringWriter();

        public KPePargeTests()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the service host can
            // bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint) libre.LocalEndpoint).Port;
            libre.Stop();
            host = KPePargeWCF.KPePargeWCF.Abrir(puerto);
            // Redirected so tests can assert on the lines the server writes for each call it
            // receives.
            Console.SetOut(consola);
        }

        public void Dispose()
        {
            // Abort closes the host at once, without waiting for open client sessions to end.
            host.Abort();
        }

        private KPeParge Nuevo()
        {
            var kpe = new KPeParge();
            kpe.Set_Appserver("localhost", puerto.ToString());
            return kpe;
        }

        /// <summary>
        /// Restarting drops every server session, with its user and company, while the client keeps
        /// its own object.
        /// </summary>
        private void Reiniciar()
        {
            host.Close();
            host = KPePargeWCF.KPePargeWCF.Abrir(puerto);
        }

        private KPeParge Conectar(string usuario)
        {
            var kpe = Nuevo();
            object salida;
            string error;
            // The login result is ignored, so callers must pass a non-empty user or later calls
            // fail.
            kpe.ProgramLogin(new object[] { usuario }, out salida, out error);
            return kpe;
        }

        [Fact]
        public void ProgramLoginAceptaUsuarioYRechazaVacio()
        {
            using (var kpe = Nuevo())
            {
                object salida;
                string error;
                Assert.Equal(0, kpe.ProgramLogin(new object[] { "ana" }, out salida, out error));
                Assert.Equal(new object[] { "ana" }, salida);
                Assert.Equal(1, kpe.ProgramLogin(new object[] { "" }, out salida, out error));
                Assert.Equal("Falta el usuario", error);
            }
        }

        [Fact]
        public void BuscarFechaServidorDevuelveElRelojDelServidor()
        {
            using (var kpe = Conectar("ana"))
                Assert.InRange(kpe.BuscarFechaServidor(), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }

        [Fact]
        public void GenericDevuelveUsuarioEmpresaYDatosDeSuSesion()
        {
            using (var kpe = Conectar("ana"))
            using (var otro = Conectar("luis"))
            {
                kpe.AsignaEmpresa(new object[] { "EMP01" });
                object salida;
                Assert.Equal(2, kpe.Generic(new object[] { "a", 7 }, out salida));
                Assert.Equal(new object[] { "ana", "EMP01", "a", 7 }, salida);
                // DBNull.Value is expected to reach the server as a one-element array holding an
                // empty string, hence the count of 1. Luis's session never set a company, so that
                // slot is null.
                Assert.Equal(1, otro.Generic(DBNull.Value, out salida));
                Assert.Equal(new object[] { "luis", null, "" }, salida);
            }
        }

        [Fact]
        public void EjecutarSQLDevuelveEmpresaYSentencia()
        {
            using (var kpe = Conectar("ana"))
            {
                kpe.AsignaEmpresa(new object[] { "EMP01" });
                object salida;
                string error;
                Assert.Equal(0, kpe.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
                Assert.Equal(new object[] { "EMP01", "SELECT 1" }, salida);
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveUnaRutaPorPrograma()
        {
            using (var kpe = Conectar("ana"))
            {
                object salida;
                kpe.BuscarPathProgramaArreglo(new object[] { "NOMINA", "RRHH" }, "-p", "A", "ana", out salida);
                Assert.Equal(new object[] { "NOMINA.exe -p", "RRHH.exe -p" }, salida);
            }
        }

        [Fact]
        public void GenerarRMTYActualizarSalidasLleganAlServidor()
        {
            using (var kpe = Conectar("ana"))
            {
                Assert.Equal(3, kpe.GenerarRMT(new object[] { 1, 2, 3 }));
                kpe.ActualizarSalidas("PRG01");
                Assert.Contains("ActualizarSalidas(PRG01)", consola.ToString());
            }
        }

        [Fact]
        public void AppServerEscribeYLeeRegistrosDeUnProveedor()
        {
            using (var kpe = Conectar("ana"))
            {
                int errores, leidos;
                object ownerData = null, parametros = DBNull.Value;
                // The server returns null, which the client is expected to hand back as
                // DBNull.Value.
                Assert.Equal(DBNull.Value, kpe.AS_ApplyUpdates("PRUEBA", Encoding.UTF8.GetBytes("uno\ndos\ntres\n"), 0,
                    out errores, ref ownerData));
                // Count -1 returns all three lines, each ending in "\n". Count 2 returns only the
                // first two.
                var todos = kpe.AS_GetRecords("PRUEBA", -1, out leidos, 0, null, ref parametros, ref ownerData);
                Assert.Equal(3, leidos);
                Assert.Equal("uno\ndos\ntres\n", Encoding.UTF8.GetString((byte[]) todos));
                var primeros = kpe.AS_GetRecords("PRUEBA", 2, out leidos, 0, "", ref parametros, ref ownerData);
                Assert.Equal(2, leidos);
                Assert.Equal("uno\ndos\n", Encoding.UTF8.GetString((byte[]) primeros));
                // Contains rather than Equal, because the provider records are static and outlive
                // each test's host, so other tests' providers may be listed too.
                Assert.Contains("PRUEBA", ((string) kpe.AS_GetProviderNames()).Split(','));
                // This server answers AS_GetParams with the provider's record count: 3 here.
                Assert.Equal(3, kpe.AS_GetParams("PRUEBA", ref ownerData));
                Assert.Equal("fila", kpe.AS_RowRequest("PRUEBA", "fila", 1, ref ownerData));
                Assert.Equal("", kpe.AS_DataRequest("PRUEBA", DBNull.Value));
                object parametrosSql = "x";
                kpe.AS_Execute("PRUEBA", "DELETE", ref parametrosSql, ref ownerData);
                // ownerData is still null after the earlier calls, so it is logged as "null".
                Assert.Contains("AS_Execute(PRUEBA, DELETE, x, null)", consola.ToString());
            }
        }

        [Fact]
        public void FallosLleganComoCOMException()
        {
            var sinIngreso = Nuevo();
            // A call made without logging in is refused by the server, and the fault is expected
            // to surface as a COMException.
            Assert.Throws<COMException>(() => sinIngreso.BuscarFechaServidor());
            var cerrado = Conectar("ana");
            cerrado.Dispose();
            Assert.Throws<COMException>(() => cerrado.BuscarFechaServidor());
        }

        [Fact]
        public void TrasReiniciarElServidorSeReconectaOFallaConMensaje()
        {
            using (var kpe = Conectar("ana"))
            {
                kpe.AsignaEmpresa(new object[] { "EMP01" });
                Reiniciar();
                object salida, parametros = DBNull.Value, ownerData = null;
                string error;
                int leidos;
                // After the restart the call still succeeds, yet the company comes back null. So
                // the new session knows the user again but not the company.
                Assert.Equal(0, kpe.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
                Assert.Equal(new object[] { null, "SELECT 1" }, salida);
                Reiniciar();
                // VACIO was never written, so it reads as zero records.
                kpe.AS_GetRecords("VACIO", -1, out leidos, 0, "", ref parametros, ref ownerData);
                Assert.Equal(0, leidos);
                Reiniciar();
                // After the third restart no reconnect is expected. The call fails with a
                // COMException carrying this message.
                var ex = Assert.Throws<COMException>(() => kpe.Generic(new object[] { "a" }, out salida));
                Assert.Contains("El tiempo de inactividad", ex.Message);
            }
        }
    }
}
