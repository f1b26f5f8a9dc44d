/*
 * Stores one VelroLor login: the organization URL, the user and organization keys, and optional
 * proxy settings, plus an Organization object that is not serialized. The three keys and the proxy
 * password are data members only through Secure wrappers that encrypt on read and decrypt on
 * write, so only encrypted text is serialized; the URL and the other proxy fields serialize as
 * plain text. Clone copies the string fields into a new entry, and VelroLorAuthListModel is the
 * serializable list of entries.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using VelroLor.DataManager.Lib.Config;
using VelroLor.Edm.Helpers;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract(Namespace = "")]
    public class VelroLorAuthListModel : BaseListModel<VelroLorAuthModel>
    {
    }

    /// <summary>
    /// ICloneable is met by Clone below, which returns object, so callers cast the result back to
    /// VelroLorAuthModel.
    /// </summary>
    [DataContract(Namespace = "")]
    public class VelroLorAuthModel : BaseGuidItem, IAuthConfig, ICloneable
    {
        #region Instance Variables

        /// <summary>
        /// Proxy use is on by default for entries built in code.
        /// </summary>
        private bool _proxyEnable = true;
        private VelroLorOrgModel _organization;
        private string _organizationApiKey;
        private string _organizationSecretKey;
        private string _organizationUrl;
        private string _proxyDomain;
        private string _proxyPassword;
        private string _proxyPort;
        private string _proxyUrl;
        private string _proxyUser;
        private string _userApiKey;
        #endregion

        #region Constructors
        #endregion

        #region Instance Properties

        [DataMember]
        public string SecureUserApiKey
        {
            // This wrapper, like the three below it, is the only serialized form of its plain
            // property. The order in which the serializer calls these setters does not matter,
            // because each one writes a separate field.
            get { return StringEncryption.Encrypt( UserApiKey ); }
            set { UserApiKey = StringEncryption.Decrypt( value ); }
        }

        [DataMember]
        public string SecureOrganizationApiKey
        {
            get { return StringEncryption.Encrypt( OrganizationApiKey ); }
            set { OrganizationApiKey = StringEncryption.Decrypt( value ); }
        }

        [DataMember]
        public string SecureOrganizationSecretKey
        {
            get { return StringEncryption.Encrypt( OrganizationSecretKey ); }
            set { OrganizationSecretKey = StringEncryption.Decrypt( value ); }
        }

        [DataMember]
        public string SecureProxyPassword
        {
            get { return StringEncryption.Encrypt( ProxyPassword ); }
            set { ProxyPassword = StringEncryption.Decrypt( value ); }
        }

        /// <summary>
        /// Not a data member, so it is not saved with the login and stays null after a load until
        /// something assigns it.
        /// </summary>
        public VelroLorOrgModel Organization
        {
            get { return _organization; }
            set { SetProperty( ref _organization, value ); }
        }


        /// <summary>
        /// Organization user API key
        /// </summary>
        public string UserApiKey
        {
            get { return _userApiKey; }
            set { SetProperty( ref _userApiKey, value ); }
        }

        /// <summary>
        /// Organization API key
        /// </summary>
        public string OrganizationApiKey
        {
            get { return _organizationApiKey; }
            set { SetProperty(ref _organizationApiKey, value); }
        }

        /// <summary>
        /// Organization secret key
        /// </summary>
        public string OrganizationSecretKey
        {
            get { return _organizationSecretKey; }
            set { SetProperty(ref _organizationSecretKey, value); }
        }

        /// <summary>
        /// Organization url
        /// </summary>
        [DataMember]
        public string OrganizationUrl
        {
            get { return _organizationUrl; }
            set
            {
                SetProperty( ref _organizationUrl, value );
                // The URL doubles as the entry's Label, which ToString prints on its first line.
                Label = _organizationUrl;
            }
        }

        /// <summary>
        /// Do we want proxy setting?
        /// </summary>
        [DataMember]
        public bool ProxyEnable
        {
            get { return _proxyEnable; }
            set { SetProperty(ref _proxyEnable, value); }
        }
        /// <summary>
        /// Proxy domain
        /// </summary>
        [DataMember]
        public string ProxyDomain
        {
            get { return _proxyDomain; }
            set { SetProperty(ref _proxyDomain, value); }
        }

        /// <summary>
        /// Proxy password
        /// </summary>
        /// <remarks>
        /// - encrypted when saved
        /// - do not retain encryption while in memory
        ///   to prevent memory scanning attacks from revealing password
        /// </remarks>
        public string ProxyPassword
        {
            get { return _proxyPassword; }
            set { SetProperty(ref _proxyPassword, value); }
        }

        /// <summary>
        /// Proxy port
        /// </summary>
        [DataMember]
        public string ProxyPort
        {
            // Kept as text; it is passed through as given and is not parsed here.
            get { return _proxyPort; }
            set { SetProperty(ref _proxyPort, value); }
        }

        /// <summary>
        /// Proxy url
        /// </summary>
        [DataMember]
        public string ProxyUrl
        {
            get { return _proxyUrl; }
            set { SetProperty(ref _proxyUrl, value); }
        }

        /// <summary>
        /// Proxy username
        /// </summary>
        [DataMember]
        public string ProxyUser
        {
            get { return _proxyUser; }
            set { SetProperty(ref _proxyUser, value); }
        }

        #endregion


        #region Instance Methods

        /// <summary>
        /// Create a copy of this authentication item
        /// </summary>
        public object Clone()
        {
            // string.Copy gives each non-null field a new string instance, and null stays null.
            // Label is not copied directly; it follows from the OrganizationUrl setter. The
            // initializer runs after the constructor, so a false ProxyEnable overrides the true
            // default.
            return new VelroLorAuthModel
            {
                OrganizationUrl = OrganizationUrl != null ? string.Copy(OrganizationUrl) : null,
                UserApiKey = UserApiKey != null ? string.Copy(UserApiKey) : null,
                OrganizationApiKey = OrganizationApiKey != null ? string.Copy(OrganizationApiKey) : null,
                OrganizationSecretKey = OrganizationSecretKey != null ? string.Copy(OrganizationSecretKey) : null,
                ProxyEnable = ProxyEnable,
                ProxyUrl = ProxyUrl != null ? string.Copy(ProxyUrl) : null,
                ProxyPort = ProxyPort != null ? string.Copy(ProxyPort) : null,
                ProxyUser = ProxyUser != null ? string.Copy(ProxyUser) : null,
                ProxyPassword = ProxyPassword != null ? string.Copy(ProxyPassword) : null,
                ProxyDomain = ProxyDomain != null ? string.Copy(ProxyDomain) : null,
            };
        }

        public override string ToString()
        {
            var ret = new StringBuilder();
            // Writes the label, the URL and the two API keys, one per line; the secret key and the
            // proxy fields are left out.
            ret.AppendLine( string.Format( "VelroLorAuthModel '{0}'", Label ) );
            ret.AppendLine( string.Format( "OrganizationUrl: {0}", OrganizationUrl ) );
            ret.AppendLine( string.Format( "UserApiKey: {0}", UserApiKey ) );
            ret.AppendLine( string.Format( "OrganizationApiKey: {0}", OrganizationApiKey ) );
            return ret.ToString();
        }
        #endregion
    }
}
