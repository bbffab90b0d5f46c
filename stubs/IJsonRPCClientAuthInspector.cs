/*
 * Stand-in for the host's auth plug-in interface (Think.RPC.Client): given a reply's headers and the
 * current auth header value, it returns the value to use next.
 */
using System.Collections.Generic;

namespace Think.RPC.Client.Primitives
{
	public interface IJsonRPCClientAuthInspector
	{
		string OnAuthHeaderReceived(IDictionary<string, string> responseHeaders, string currentAuthHeaderValue);
	}
}
