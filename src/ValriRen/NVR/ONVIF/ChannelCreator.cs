/*
 * Creates typed WCF client channels to a service address, and the variants differ in how
 * credentials are attached: HTTP digest, a UsernameClientCredentials behavior, or a choice made by
 * inspecting the binding. Every variant first turns off Expect: 100-continue through
 * ServicePointManager, which applies to the whole process.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security.Tokens;
using System.ServiceModel.Security;

using Microsoft.ServiceModel.Samples.CustomToken;
using System.Security.Principal;

namespace ValriRen.NVR.ONVIF
{
    public class ChannelCreator
    {
        /// <summary>
        /// Pairs with the digest binding from BindingCreator._CreateBinding5: the user name and
        /// password go to HTTP digest with impersonation allowed.
        /// </summary>
        public TChannel _GetChannel5<TChannel>(Binding binding, string serviceAddressText, string serverUsername, string serverPassword, DateTime created)
        {
            System.Net.ServicePointManager.Expect100Continue = false;

            EndpointAddress endpointaddress = new EndpointAddress(serviceAddressText);
            ChannelFactory<TChannel> channelFactory = new ChannelFactory<TChannel>(binding, endpointaddress);

            channelFactory.Credentials.HttpDigest.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
            channelFactory.Credentials.HttpDigest.ClientCredential.UserName = serverUsername;
            channelFactory.Credentials.HttpDigest.ClientCredential.Password = serverPassword;           

            TChannel channel = channelFactory.CreateChannel();
            return channel;
        }


       

        /// <summary>
        /// binding must be a CustomBinding or the cast below throws. When it holds a
        /// TransportSecurityBindingElement, the default ClientCredentials behavior is swapped for
        /// UsernameClientCredentials built from the user name, password and created. Otherwise only
        /// the UserName credentials set here stay on the factory.
        /// </summary>
        public TChannel _GetChannel<TChannel>(Binding binding, string serviceAddressText, string serverUsername, string serverPassword, DateTime created)
        {
            System.Net.ServicePointManager.Expect100Continue = false;

            EndpointAddress endpointaddress = new EndpointAddress(serviceAddressText);
            ChannelFactory<TChannel> channelFactory = new ChannelFactory<TChannel>(binding, endpointaddress);


            UsernameClientCredentials credentials = new UsernameClientCredentials(new UsernameInfo(serverUsername, serverPassword, created));

           
            // Override the built-in credentials with the username/password
            channelFactory.Credentials.UserName.UserName = serverUsername;
            channelFactory.Credentials.UserName.Password = serverPassword;

            // Elements.Contains(Type) looks for an element of that type, which _CreateBinding adds
            // only when security is true.
            bool use_micros = ((CustomBinding)binding).Elements.Contains(typeof(TransportSecurityBindingElement));
            if ( use_micros)
            { 
              // Remove the built-in credentials and replace them with the ones provided.
              channelFactory.Endpoint.Behaviors.Remove(typeof(System.ServiceModel.Description.ClientCredentials));
              channelFactory.Endpoint.Behaviors.Add(credentials);
            }

            // Create the channel
            TChannel channel = channelFactory.CreateChannel();

            return channel;
        }
      

        /// <summary>
        /// Always replaces the credentials behavior, whatever elements the binding holds.
        /// </summary>
        private TChannel _GetChannel2<TChannel>(Binding binding, string serviceAddressText, string serverUsername, string serverPassword, DateTime created)
        {
            System.Net.ServicePointManager.Expect100Continue = false;

            EndpointAddress endpointaddress = new EndpointAddress(serviceAddressText);
            ChannelFactory<TChannel> channelFactory = new ChannelFactory<TChannel>(binding, endpointaddress);

            // Create the client credentials with the username and password
            UsernameClientCredentials credentials = new UsernameClientCredentials(new UsernameInfo(serverUsername, serverPassword, created));

            // Remove the built-in credentials and replace them with the ones provided.
            channelFactory.Endpoint.Behaviors.Remove(typeof(System.ServiceModel.Description.ClientCredentials));
            channelFactory.Endpoint.Behaviors.Add(credentials);

            // Create the channel
            TChannel channel = channelFactory.CreateChannel();

            return channel;
        }

       
    }
}
