// Stand-in for the Kactus application server, a whole ERP back end that can't be had here and is not rebuilt:
// a plain IKPePargeWCF service that lets KPePargeBD's code run. Every answer is computed from what it is sent;
// each client session has its own user and company, and the providers' records are shared while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KPePargeBD.ServiceReference;

namespace KPePargeWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KPePargeWCF : IKPePargeWCF
    {
        private static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>();
        private string usuario;
        private object empresa;

        public static void Main(string[] args)
        {
            var puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            var host = Abrir(puerto);
            Console.WriteLine("KPePargeWCF escuchando en net.tcp://localhost:" + puerto + "/IKPePargeWCF (Enter para terminar)");
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(KPePargeWCF));
            host.AddServiceEndpoint(typeof(IKPePargeWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/IKPePargeWCF");
            host.Open();
            return host;
        }

        private static string Texto(object valor)
        {
            if (valor == null) return "null";
            if (valor is byte[]) return "'" + Encoding.UTF8.GetString((byte[]) valor) + "'";
            if (valor is object[]) return "{" + string.Join(", ", ((object[]) valor).Select(Texto)) + "}";
            return valor.ToString();
        }

        private void Recibir(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (operacion != "ProgramLogin" && usuario == null)
                throw new FaultException("No ha ingresado: llame primero a ProgramLogin");
        }

        private static List<string> Registros(string proveedor)
        {
            List<string> registros;
            if (!Proveedores.TryGetValue(proveedor, out registros))
                Proveedores[proveedor] = registros = new List<string>();
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("ProgramLogin", (object) pDataIN);
            var usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(usuarioIN))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", (object) pDataIN);
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", (object) pDataIN);
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", (object) pDataIN);
            pDataOUT = new[] { empresa, pDataIN[0] };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object) (p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", (object) pDataIN);
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Proveedores)
                Registros(ProviderName).AddRange(Encoding.UTF8.GetString((byte[]) Delta)
                    .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (Proveedores)
            {
                var registros = Registros(ProviderName);
                var leidos = (Count == -1 ? registros : registros.Take(Count)).ToList();
                RecsOut = leidos.Count;
                return Encoding.UTF8.GetBytes(string.Concat(leidos.Select(r => r + "\n")));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            lock (Proveedores)
                return string.Join(",", Proveedores.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName, OwnerData);
            lock (Proveedores)
                return Registros(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }
    }
}
