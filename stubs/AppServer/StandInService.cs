// Stand-in for the application server's service: one instance per connection, the session.
// Each answer is computed from the request and the server's providers.
using System;
using System.Linq;
using System.ServiceModel;
using KBpRecEvBD.ServiceReference;

namespace AppServer
{
    public class StandInService : IKBpRecEvWCF
    {
        private StandInServer server;

        /// <summary>
        /// Usuario de la sesión, puesto por un ProgramLogin bueno.
        /// </summary>
        public string User;

        /// <summary>
        /// Lo último que recibieron ActualizarSalidas y AsignaEmpresa.
        /// </summary>
        public string Salida;
        public object[] Empresa;

        public StandInService(StandInServer server)
        {
            this.server = server;
        }

        private Provider Find(string ProviderName)
        {
            if (!server.Providers.TryGetValue(ProviderName, out Provider provider))
            {
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            return provider;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Find(ProviderName).Records.AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var records = Find(ProviderName).Records;
            object[] page = records.Take(Count == -1 ? records.Count : Count).ToArray();
            RecsOut = page.Length;
            return page;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Find(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", server.Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Find(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Find(ProviderName).Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN?.FirstOrDefault() as string;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Usuario vacío";
                return 0;
            }
            User = user;
            pDataOUT = pDataIN;
            pStError = string.Empty;
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Salida = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN != null && pDataIN.Length > 0 ? 1 : 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (string.IsNullOrEmpty(pDataIN?.FirstOrDefault() as string))
            {
                pDataOUT = null;
                pStError = "Sentencia vacía";
                return 0;
            }
            pDataOUT = pDataIN;
            pStError = string.Empty;
            return 1;
        }
    }
}
