/*
 * COM-visible contract, under a fixed interface GUID, for the operations KPeParge forwards to the
 * remote service; arrays travel as plain object so COM callers can pass variants.
 */
using System;
using System.Runtime.InteropServices;


namespace KPePargeBD
{
    [ComVisible(true)]
    [Guid("BA2F1B92-1EF2-4277-B63D-F6FC5CAB5C16")]
    public interface IKPeParge
    {
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// InicializaServer reads a return of 1 as a failed login and raises the error text.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
