/*
 * Returns a fixed organization profile after a one-second simulated server delay, ignoring the
 * auth config and cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using VelroLor.DataManager.Lib.Config;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service.Mock
{
    public class MockVelroLorService : IVelroLorService
    {
        public Task<VelroLorOrgModel> GetOrganizationInformation(IAuthConfig skAuthConfig, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                //Simulate a slow server
                await Task.Delay(1000);
                // A new model on each call, with both feature flags on and limits of 1,000,000
                // rows and 200 columns.
                return new VelroLorOrgModel()
                {
                    IsBridgeEnabled = true,
                    IsPelEnabled = true,
                    MaxRows = 1000000,
                    MaxColumns = 200
                };
            });
        }
    }
}
