/*
 * Declares a cancellable fetch of organisation information for the given authentication
 * configuration.
 */
using System.Threading;
using System.Threading.Tasks;
using VelroLor.DataManager.Lib.Config;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service
{
    public interface IVelroLorService
    {
        Task<VelroLorOrgModel> GetOrganizationInformation(IAuthConfig skAuthConfig, CancellationToken cancellationToken);
    }
}
