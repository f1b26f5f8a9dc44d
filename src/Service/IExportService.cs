/*
 * Declares the export step, which runs the export a configuration describes and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service
{
    public interface IExportService
    {
        Task<ExportMessages> Export(ExportConfigModel exportConfig, CancellationToken cancellationToken);
    }
}
