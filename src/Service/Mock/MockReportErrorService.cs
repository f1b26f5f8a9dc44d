/*
 * Simulates reporting an export log: discards the summary, hostname and email, and completes after
 * a one-second delay.
 */
using System.Threading.Tasks;

namespace VelroLor.Edm.Service.Mock
{
    public class MockReportErrorService : IReportErrorService
    {

        public Task ReportExportLog(string summary, string hostname, string email)
        {
            return Task.Run(async () =>
                {
                    await Task.Delay(1000);
                });
        }

    }
}
