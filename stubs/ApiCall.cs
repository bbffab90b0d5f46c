/*
 * Stand-in for the host's call description (Think.RPC.Client): one call on the service, as the
 * JSON-RPC client would send it, for an inspector to rewrite.
 */
using System.Collections.Generic;

namespace Think.RPC.Client.Primitives
{
	public class ApiCall
	{
		public string Method { get; set; }
		public string Uri { get; set; }
		public string HttpMethod { get; set; }
		public string Accept { get; set; }
		public string ContentType { get; set; }
		public IDictionary<string, string> Headers { get; set; }
		public IList<ApiCallArgument> Arguments { get; set; } = new List<ApiCallArgument>();
	}

	public class ApiCallArgument
	{
		/// <summary>Null for a positional argument.</summary>
		public string Name { get; set; }
		public object Value { get; set; }
	}
}
