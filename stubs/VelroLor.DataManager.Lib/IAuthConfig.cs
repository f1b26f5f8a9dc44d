// Stand-in for the VelroLor cloud client library: the login that VelroLorDataManager.Init takes.
namespace VelroLor.DataManager.Lib.Config
{
    public interface IAuthConfig
    {
        /// <summary>The organisation's service: here a file:// URL or path of its folder.</summary>
        string OrganizationUrl { get; }
        string UserApiKey { get; }
        string OrganizationApiKey { get; }
        string OrganizationSecretKey { get; }
    }
}
