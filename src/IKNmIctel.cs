/*
 * Defines the COM-visible contract that KNmIctel implements for its login, generic, server-date,
 * SQL and processing calls. Array-shaped parameters are declared as plain object so COM variants
 * pass through, and the class casts them to object arrays itself.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmIctelBD
{
    /// <summary>
    /// COM clients bind to this fixed GUID, so changing it or reordering members breaks clients
    /// already registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("2D19D208-A9F3-436A-BAF9-4634E8F7BCF5")]
    public interface IKNmIctel
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int procesar(object pDataIn, out object pDataOut, out string pStError);
        int progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
