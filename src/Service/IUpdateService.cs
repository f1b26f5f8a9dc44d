/*
 * Declares checking for a newer release and installing it.
 */
using System.Threading.Tasks;

namespace VelroLor.Edm.Service
{
    public interface IUpdateService
    {
        Task<bool> UpdateAvailable();
        Task PerformUpdate();
    }
}
