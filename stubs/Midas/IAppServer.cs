// Stand-in for Midas.IAppServer, the data-provider interface of the client middleware's type
// library. That library is outside code that no registry serves; this holds only the AS_* members
// that KBiDatma implements, with KBiDatma's signatures.
using System;
namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData);
        Object AS_DataRequest(string ProviderName, Object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(string ProviderName, ref Object OwnerData);
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);
    }
}
