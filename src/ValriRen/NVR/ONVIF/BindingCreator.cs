/*
 * Builds WCF bindings for SOAP 1.2 calls to ONVIF services, each a stack of message encoding over
 * HTTP transport. Some variants add a username-token security element; others use HTTP digest.
 * _CreateBinding is the variant with raised size limits and explicit timeouts, while the others
 * keep WCF defaults. ChannelCreator._GetChannel casts its binding to CustomBinding and inspects
 * its elements, and every non-null result here is a CustomBinding.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security.Tokens;
using System.ServiceModel.Security;

using Microsoft.ServiceModel.Samples.CustomToken;

namespace ValriRen.NVR.ONVIF
{
    public class BindingCreator
    {
        #region can use

        /// <summary>
        /// use http transport
        /// </summary>
        /// <param name="security"></param>
        /// <returns></returns>
        public Binding _CreateBinding5(bool security)
        {
            Binding retval = null;

            if (security)
            {
                /// HTTP
                HttpTransportBindingElement http = new HttpTransportBindingElement();
                http.AuthenticationScheme = System.Net.AuthenticationSchemes.Digest;

                TextMessageEncodingBindingElement msg_encoding = new TextMessageEncodingBindingElement();
                msg_encoding.MessageVersion = MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, AddressingVersion.None);

                retval = new CustomBinding(msg_encoding, http);
            }

            return retval;
        }

        /// <summary>
        /// Takes the HTTP transport from a BasicHttpBinding in TransportCredentialOnly mode with
        /// Digest credentials, which authenticates over plain HTTP, and pairs it with a SOAP 1.2
        /// encoder. The security argument does not change the result.
        /// </summary>
        public System.ServiceModel.Channels.Binding _CreateBinding4(bool security)
        {
            TransportSecurityBindingElement transportSecurity = new TransportSecurityBindingElement();
            transportSecurity.EndpointSupportingTokenParameters.SignedEncrypted.Add(
                new UsernameTokenParameters());
            transportSecurity.AllowInsecureTransport = true;
            transportSecurity.IncludeTimestamp = false;

            TextMessageEncodingBindingElement soap12Encoding = new TextMessageEncodingBindingElement(MessageVersion.Soap12, UTF8Encoding.UTF8);

            BasicHttpBinding siteExtension = new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly);
            siteExtension.Security.Transport.ClientCredentialType = HttpClientCredentialType.Digest;

            BindingElementCollection elements = new BindingElementCollection();
            elements.Add(soap12Encoding);
            foreach (BindingElement element in siteExtension.CreateBindingElements())
            {
                // Keeping BasicHttpBinding's own encoder would give the stack two message
                // encoders.
                if (element is TextMessageEncodingBindingElement)
                {
                    //Skip the message encoding binding element.
                }
                else
                {
                    elements.Add(element);
                }
            }

            CustomBinding binding = new CustomBinding(elements);
            return binding;
        }

        /// <summary>
        /// HTTPS without a client certificate when useTls is set, plain HTTP otherwise.
        /// </summary>
        private HttpTransportBindingElement CreateTransportBindingElement(bool useTls)
        {
            HttpTransportBindingElement result;
            if (useTls)
            {
                HttpsTransportBindingElement https = new HttpsTransportBindingElement();
                https.RequireClientCertificate = false;
                result = https;
            }
            else
            {
                result = new HttpTransportBindingElement();
            }
            return result;
        }
       
        /// <summary>
        /// The security element goes first and the transport last, the order WCF requires in a
        /// custom binding. Both branches lift MaxReceivedMessageSize to int.MaxValue so large
        /// responses are accepted.
        /// </summary>
        public Binding _CreateBinding(bool security)
        {
            HttpTransportBindingElement http = new HttpTransportBindingElement();
            http.MaxReceivedMessageSize = int.MaxValue;

            if (!security)
            {
                // The unsecured channel avoids proxies and keep-alive and streams responses, while
                // requests stay buffered.
                http.KeepAliveEnabled = false;
                http.MaxBufferSize = int.MaxValue;
                http.ProxyAddress = null;
                http.BypassProxyOnLocal = true;
                http.UseDefaultWebProxy = false;
                http.TransferMode = System.ServiceModel.TransferMode.StreamedResponse;
                http.AuthenticationScheme = System.Net.AuthenticationSchemes.Anonymous; // no credentials go on this channel (Mono refuses Basic with an empty user name)
            }


            TextMessageEncodingBindingElement w12_TextMessageEncodingBindingElement = new TextMessageEncodingBindingElement(MessageVersion.Soap12, UTF8Encoding.UTF8);
            // Lifts the reader quota so long string content in responses is not rejected.
            w12_TextMessageEncodingBindingElement.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            

            CustomBinding retval = (security) ? new CustomBinding(_CreateUsernameSecurity(), w12_TextMessageEncodingBindingElement, http) : new CustomBinding(w12_TextMessageEncodingBindingElement, http);
            // Opening and closing get 30 seconds, a send up to 10 minutes and a receive 3 minutes.
            retval.CloseTimeout = TimeSpan.FromSeconds((double)30);
            retval.OpenTimeout = TimeSpan.FromSeconds((double)30);
            retval.SendTimeout = TimeSpan.FromMinutes((double)10);
            retval.ReceiveTimeout = TimeSpan.FromMinutes((double)3);
            return retval;
        }

        // Built in its own method: Mono lacks AllowInsecureTransport, which would stop the unsecured binding too.
        private TransportSecurityBindingElement _CreateUsernameSecurity()
        {
            // The username token travels as a signed-and-encrypted supporting token.
            // AllowInsecureTransport lets it go over plain HTTP, and with IncludeTimestamp false
            // no timestamp is added to the security header.
            TransportSecurityBindingElement username = new TransportSecurityBindingElement();
            username.EndpointSupportingTokenParameters.SignedEncrypted.Add(
                new UsernameTokenParameters());
            username.AllowInsecureTransport = true;
            username.IncludeTimestamp = false;
            return username;
        }
      
        /// <summary>
        /// Same element order as the secured _CreateBinding, but with default sizes, quotas and
        /// timeouts.
        /// </summary>
        private Binding _CreateBinding2()
        {
            HttpTransportBindingElement http = new HttpTransportBindingElement();

            TransportSecurityBindingElement username = new TransportSecurityBindingElement();
            username.EndpointSupportingTokenParameters.SignedEncrypted.Add(
                new UsernameTokenParameters());
            username.AllowInsecureTransport = true;
            username.IncludeTimestamp = false;


            TextMessageEncodingBindingElement w12_TextMessageEncodingBindingElement =
                new TextMessageEncodingBindingElement(MessageVersion.Soap12, UTF8Encoding.UTF8);

            CustomBinding retval = new CustomBinding(username, w12_TextMessageEncodingBindingElement, http);
           
            return retval;
        }
        #endregion
    }
}
