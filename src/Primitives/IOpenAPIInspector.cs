/*
 * A hook that may replace the request body and, by returning non-null, the decoded reply.
 */
namespace Think.RPC.Client.OpenAPI.Primitives
{
	public interface IOpenAPIInspector
	{
		string Request(string method, string uri, string request);

		object Response(string method, string uri, string response);
	}
}
