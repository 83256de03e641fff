// Example client: does the part of the Kactus Delphi client that creates KPePargeBD.KPeParge and calls it.
// mono KPePargeCliente.exe host port user company [statement]
using System;
using System.Runtime.InteropServices;
using System.Text;
using KPePargeBD;

namespace KPePargeCliente
{
    public static class Program
    {
        /// <summary>
        /// Arrays are joined with ", " so that a multi-value output prints element by element; any
        /// other value goes through Convert.ToString, which turns null into an empty string.
        /// </summary>
        private static string Texto(object valor)
        {
            return valor is object[] ? string.Join(", ", (object[]) valor) : Convert.ToString(valor);
        }

        public static int Main(string[] args)
        {
            // With fewer than four arguments, it prints the usage line and exits with code 2,
            // which keeps a usage error apart from the code 1 used for failed calls.
            if (args.Length < 4)
            {
                Console.WriteLine("Uso: mono KPePargeCliente.exe host puerto usuario empresa [sentencia]");
                return 2;
            }
            var kpe = new KPeParge();
            try
            {
                kpe.Set_Appserver(args[0], args[1]);
                object salida;
                string error;
                // A result of 1 counts as a failed login: the error text is printed and the
                // program stops before the company is assigned.
                if (kpe.ProgramLogin(new object[] { args[2] }, out salida, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + Texto(salida));
                kpe.AsignaEmpresa(new object[] { args[3] });
                Console.WriteLine("BuscarFechaServidor: " + kpe.BuscarFechaServidor());
                // The statement is the optional fifth argument, so EjecutarSQL runs only when it
                // is given.
                if (args.Length > 4)
                {
                    var ret = kpe.EjecutarSQL(new object[] { args[4] }, out salida, out error);
                    Console.WriteLine("EjecutarSQL: " + ret + " " + Texto(salida) + " " + error);
                }
                int errores, leidos;
                // Both values are passed by ref, so each call may replace them; the ownerData left
                // by AS_ApplyUpdates is then handed on to AS_GetRecords.
                object ownerData = null, parametros = DBNull.Value;
                // The delta is the UTF-8 text "user;company", for example "ana;01" for the
                // arguments ana and 01, and it is sent to provider CLIENTES before that provider
                // is read back.
                kpe.AS_ApplyUpdates("CLIENTES", Encoding.UTF8.GetBytes(args[2] + ";" + args[3]), 0, out errores,
                    ref ownerData);
                var datos = (byte[]) kpe.AS_GetRecords("CLIENTES", -1, out leidos, 0, "", ref parametros, ref ownerData);
                Console.Write("AS_GetRecords: " + leidos + " registros\n" + Encoding.UTF8.GetString(datos));
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                // Because it sits in finally, Dispose runs on every exit from the try, including
                // the early return after a failed login and the COMException path.
                kpe.Dispose();
            }
        }
    }
}
