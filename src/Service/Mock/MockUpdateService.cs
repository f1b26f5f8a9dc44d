/*
 * Fake update service: UpdateAvailable always answers false, and PerformUpdate waits about a
 * second on the thread pool without updating anything.
 */
using System;
using System.Threading.Tasks;

namespace VelroLor.Edm.Service.Mock
{
    class MockUpdateService : IUpdateService
    {
        #region IUpdateService
        public Task<bool> UpdateAvailable()
        {
            return Task.Run(() =>
            {
                Task.Delay(1000);
                return false;
            });
        }
        public Task PerformUpdate()
        {
            return Task.Run(async () =>
            {
                await Task.Delay(1000);
            });
        }
        #endregion
    }

}
