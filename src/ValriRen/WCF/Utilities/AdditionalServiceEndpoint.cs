/*
 * Holds a URI, a binding and a list of endpoint behaviors describing one extra service endpoint;
 * the behavior list starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ValriRen.WCF.Utilities
{
    public class AdditionalServiceEndpoint
    {
		public Uri URI { get; set; }

		public Binding Binding { get; set; }

		public List<IEndpointBehavior> Behavior { get; set; }

		public AdditionalServiceEndpoint()
		{
			Behavior = new List<IEndpointBehavior>();
		}
    }
}
