/*
 * Stand-in for the host's plug-in interface (Think.RPC.Client): the host asks it for extra headers,
 * lets it shape each call before sending, and hands it each raw reply.
 */
using System.Collections.Generic;

namespace Think.RPC.Client.Primitives
{
	public interface IJsonRPCClientInspector
	{
		IEnumerable<KeyValuePair<string, string>> GetRequestHeaders();

		string OnPrepareCall(ApiCall call);

		object OnPreprocessResult(ApiCall call, string res);
	}
}
