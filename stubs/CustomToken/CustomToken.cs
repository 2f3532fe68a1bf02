// Stand-in for Microsoft.ServiceModel.Samples.CustomToken (not served): puts a WS-Security UsernameToken (PasswordDigest, Nonce, Created) on each request.
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Text;
using System.Xml;

namespace Microsoft.ServiceModel.Samples.CustomToken
{
    /// <summary>
    /// The login and the time the token is stamped with (the device's clock, so a camera that
    /// checks Created accepts it).
    /// </summary>
    public class UsernameInfo
    {
        public UsernameInfo(string userName, string password, DateTime created)
        {
            UserName = userName;
            Password = password;
            Created = created;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public DateTime Created { get; private set; }
    }

    /// <summary>
    /// A user-name supporting token for a security binding element.
    /// </summary>
    public class UsernameTokenParameters : UserNameSecurityTokenParameters
    {
        public UsernameTokenParameters()
        {
        }

        protected UsernameTokenParameters(UsernameTokenParameters other) : base(other)
        {
        }

        protected override SecurityTokenParameters CloneCore()
        {
            return new UsernameTokenParameters(this);
        }
    }

    /// <summary>
    /// Client credentials that supply the UsernameInfo login and write its token in the digest form.
    /// </summary>
    public class UsernameClientCredentials : ClientCredentials
    {
        private UsernameInfo _info;

        public UsernameClientCredentials(UsernameInfo info)
        {
            _info = info;
            UserName.UserName = info.UserName;
            UserName.Password = info.Password;
        }

        protected UsernameClientCredentials(UsernameClientCredentials other) : base(other)
        {
            _info = other._info;
        }

        public UsernameInfo UsernameInfo { get { return _info; } }

        protected override ClientCredentials CloneCore()
        {
            return new UsernameClientCredentials(this);
        }

        public override SecurityTokenManager CreateSecurityTokenManager()
        {
            return new UsernameTokenManager(this);
        }

        private class UsernameTokenManager : ClientCredentialsSecurityTokenManager
        {
            private UsernameInfo _info;

            public UsernameTokenManager(UsernameClientCredentials credentials) : base(credentials)
            {
                _info = credentials._info;
            }

            public override SecurityTokenSerializer CreateSecurityTokenSerializer(SecurityTokenVersion version)
            {
                return new UsernameTokenSerializer(_info);
            }
        }

        private class UsernameTokenSerializer : WSSecurityTokenSerializer
        {
            private const string WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            private const string WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
            private UsernameInfo _info;

            public UsernameTokenSerializer(UsernameInfo info)
            {
                _info = info;
            }

            protected override void WriteTokenCore(XmlWriter writer, SecurityToken token)
            {
                UserNameSecurityToken user = token as UserNameSecurityToken;
                if (user == null)
                {
                    base.WriteTokenCore(writer, token);
                    return;
                }
                // PasswordDigest = Base64(SHA1(nonce + created + password))
                byte[] nonce = new byte[16];
                new RNGCryptoServiceProvider().GetBytes(nonce);
                string created = _info.Created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                byte[] created_bytes = Encoding.UTF8.GetBytes(created);
                byte[] password_bytes = Encoding.UTF8.GetBytes(user.Password ?? String.Empty);
                byte[] all = new byte[nonce.Length + created_bytes.Length + password_bytes.Length];
                nonce.CopyTo(all, 0);
                created_bytes.CopyTo(all, nonce.Length);
                password_bytes.CopyTo(all, nonce.Length + created_bytes.Length);
                string digest = Convert.ToBase64String(SHA1.Create().ComputeHash(all));

                writer.WriteStartElement("wsse", "UsernameToken", WSSE);
                writer.WriteAttributeString("wsu", "Id", WSU, token.Id);
                writer.WriteElementString("wsse", "Username", WSSE, user.UserName);
                writer.WriteStartElement("wsse", "Password", WSSE);
                writer.WriteAttributeString("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest");
                writer.WriteString(digest);
                writer.WriteEndElement();
                writer.WriteStartElement("wsse", "Nonce", WSSE);
                writer.WriteAttributeString("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
                writer.WriteString(Convert.ToBase64String(nonce));
                writer.WriteEndElement();
                writer.WriteElementString("wsu", "Created", WSU, created);
                writer.WriteEndElement();
            }
        }
    }
}
