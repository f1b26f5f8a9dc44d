/*
 * Stands in for an export: waits about one second on a pool thread, then returns an ExportMessages
 * built from null.
 */
using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service.Mock
{
    class MockExportService : IExportService
    {

        public Task<ExportMessages> Export(ExportConfigModel exportConfig, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
                {
                    // The cancellation token is never used, so this wait always runs in full.
                    await Task.Delay(1000);
                    return new ExportMessages(null);
                 });
        }

    }
}
