/*
 * Stores one SQL Server login and turns it into a connection string. AuthType chooses between a
 * raw connection string and one built from the server, user and password fields. The password and
 * the raw string are serialized only through encrypted wrapper properties. ToString prints the
 * resulting connection string with the password text masked, and SqlServerAuthListModel is the
 * serializable list of these entries.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Security.Policy;
using VelroLor.Edm.Helpers;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract(Namespace = "")]
    public class SqlServerAuthListModel : BaseListModel<SqlServerAuthModel>
    {
    }

    [DataContract(Namespace = "")]
    public class SqlServerAuthModel : BaseGuidItem
    {
        public const string AUTH_WINDOWS = "Windows";
        public const string AUTH_SQL = "SQL";
        public const string AUTH_TRUSTED = "Windows (Trusted)";
        public const string AUTH_CONNECTION_STRING = "Connection String";

        #region Instance Properties

        /// <summary>
        /// New entries default to trusted Windows authentication.
        /// </summary>
        private string _authType = AUTH_TRUSTED;
        private string _connectionString;
        private string _password;
        private string _serverName;
        private string _username;

        [DataMember]
        public string AuthType
        {
            get { return _authType; }
            set { SetProperty(ref _authType, value); }
        }

        [DataMember]
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                SetProperty( ref _serverName, value );
                // The server name doubles as the entry's Label, which ToString prints.
                Label = _serverName;
            }
        }

        [DataMember]
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        // Encrypted for serialization
        [DataMember]
        public string SecurePassword
        {
            // Encrypts on every read and decrypts into Password on every write. Password itself is
            // not a data member, so only the encrypted form is serialized. SecureConnectionString
            // below works the same way.
            get { return StringEncryption.Encrypt( Password ); }
            set { Password = StringEncryption.Decrypt( value ); }
        }
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        // Encrypted for serialization
        [DataMember]
        public string SecureConnectionString
        {
            get { return StringEncryption.Encrypt( ConnectionString ); }
            set { ConnectionString = StringEncryption.Decrypt( value ); }
        }
        public string ConnectionString
        {
            get { return _connectionString; }
            set { SetProperty( ref _connectionString, value ); }
        }

        /// <summary>
        /// The connection string used to connect to sql server
        /// </summary>
        public string SqlServerConnectionString
        {
            get
            {
                // Connect to the specified connection string?
                if( AuthType == AUTH_CONNECTION_STRING ) 
                    return ConnectionString;

                // Otherwise build the connection from the parameters
                var builder = new SqlConnectionStringBuilder(); 
                // With AUTH_WINDOWS, or any other unlisted value, neither branch below runs, so
                // the string holds only the timeout, the non-blank fields and MARS.
                builder.ConnectTimeout = 60;

                if( AuthType == AUTH_TRUSTED )
                    builder["Trusted_Connection"] = true; 
                else if( AuthType == AUTH_SQL )
                    builder.NetworkLibrary = "DBMSSOCN"; 

                // A blank server, user or password is left out rather than written as empty.
                if( !string.IsNullOrWhiteSpace( ServerName ) )
                    builder.DataSource = ServerName; 
                if( !string.IsNullOrWhiteSpace( Username ) )
                    builder.UserID = Username; 
                if( !string.IsNullOrWhiteSpace( Password ) )
                    builder.Password = Password; 

                builder.MultipleActiveResultSets = true;

                return builder.ConnectionString; 
            }
        }

        #endregion

        #region Instance Methods

        public override string ToString()
        {
            var ret = new StringBuilder();
            ret.Append( string.Format( "SqlServerAuthModel '{0}': ", Label ));

            // Mask password if specified
            ret.Append(SqlServerConnectionString);
            // StringBuilder.Replace swaps every occurrence of the password text, including any
            // inside other fields. With AUTH_CONNECTION_STRING, the stored string is shown and
            // masked in the same way.
            if( !string.IsNullOrWhiteSpace( Password ) ) 
                ret.Replace( Password, "PASSWORD" );
            return ret.ToString();
        }
        #endregion
    }
}
