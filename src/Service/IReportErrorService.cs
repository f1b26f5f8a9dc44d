/*
 * Declares sending the export log with a summary, host name and email.
 */
using System.Threading.Tasks;

namespace VelroLor.Edm.Service
{
    public interface IReportErrorService
    {
        Task ReportExportLog(string summary, string hostname, string email);
    }
}
