using System.Collections.Generic;
using System.ServiceModel;
using System.Text.Json.Nodes;
using Think.RPC.Client.OpenAPI.Primitives;
using Think.RPC.Client.Primitives;
using Xunit;

namespace Think.RPC.Client.OpenAPI.Tests
{
	public interface ITestService
	{
		/// <summary>
		/// Called as "find"; AppendMethodName puts that name in the path before the id segment.
		/// </summary>
		[OperationContract(Name = "find"), AppendMethodName]
		object Search([QueryPath] string id, [QueryParam("q")] string text, [QueryParam] int? page);

		/// <summary>
		/// Action "items" names the path, so "store" routes to /items (see the theory below).
		/// </summary>
		[OperationContract(Name = "store", Action = "items"), AppendMethodName, HttpMethod(HttpMethodAttribute.HttpMethod.PUT)]
		object Store([Header("Authorization", "Bearer")] string token, [Header] string trace, [PayloadProperty("title")] string name, string note, string extra);

		/// <summary>
		/// With no contract name, Ping is called and routed by its own name, and defaults to GET.
		/// </summary>
		[AppendMethodName]
		object Ping();

		[HttpMethod(HttpMethodAttribute.HttpMethod.DELETE)]
		object Remove([QueryPath] string id);

		/// <summary>
		/// Its one unattributed object argument becomes the whole body.
		/// </summary>
		[HttpMethod(HttpMethodAttribute.HttpMethod.POST)]
		object Send(object item);
	}

	public class OpenAPIInspectorTests
	{
		/// <summary>
		/// Implements both interfaces, so it also receives auth replies, unlike RequestOnlyHook.
		/// </summary>
		private class Hook : IOpenAPIInspector, IJsonRPCClientAuthInspector
		{
			public List<string> Seen = new List<string>();

			public string Request(string method, string uri, string request)
			{
				Seen.Add($"{method} {uri} {request}");
				return "replaced";
			}

			public object Response(string method, string uri, string response)
			{
				// Null tells the inspector to keep its own decoding, as the "3" reply below shows.
				return response == "hooked" ? "from hook" : null;
			}

			public string OnAuthHeaderReceived(IDictionary<string, string> responseHeaders, string currentAuthHeaderValue)
			{
				// Concatenates both inputs, so the assertion proves each one was passed through.
				return responseHeaders["Token"] + currentAuthHeaderValue;
			}
		}

		private class RequestOnlyHook : IOpenAPIInspector
		{
			public string Request(string method, string uri, string request) => request;

			public object Response(string method, string uri, string response) => null;
		}

		private static ApiCall Call(string method, params object[] args)
		{
			var call = new ApiCall { Method = method, Uri = "http://host/api", HttpMethod = "POST", ContentType = "application/json" };
			foreach (var arg in args)
			{
				// A ready ApiCallArgument keeps its Name; any other value, null included, becomes
				// a positional argument.
				call.Arguments.Add(arg as ApiCallArgument ?? new ApiCallArgument { Value = arg });
			}
			return call;
		}

		[Fact]
		public void RoutesCallToVerbPathAndQuery()
		{
			var call = Call("find", "a b", "x&y", 2);

			var body = new OpenAPIInspector<ITestService>().OnPrepareCall(call);

			Assert.Equal("GET", call.HttpMethod);
			// "a b" is escaped to a%20b in the path, "x&y" to x%26y in the query, and page 2 is
			// appended as page=2.
			Assert.Equal("http://host/api/find/a%20b?q=x%26y&page=2", call.Uri);
			Assert.Equal("application/json", call.Accept);
			// A GET carries no content type, and its body is the empty object.
			Assert.Null(call.ContentType);
			Assert.Equal("{}", body);
		}

		[Theory]
		[InlineData("store", "http://host/api/items", "PUT")]
		[InlineData("Ping", "http://host/api/Ping", "GET")]
		[InlineData("Remove", "http://host/api/5", "DELETE")]
		public void NamesOperationByActionContractOrCallName(string method, string uri, string verb)
		{
			// Five positional arguments go to every method; Ping and Remove ignore the ones past
			// their parameter lists, and Remove puts "5" in the path.
			var call = Call(method, "5", "r", "n", "o", "e");

			new OpenAPIInspector<ITestService>().OnPrepareCall(call);

			Assert.Equal(uri, call.Uri);
			Assert.Equal(verb, call.HttpMethod);
		}

		[Fact]
		public void UnknownMethodThrowsRemoteException()
		{
			var inspector = new OpenAPIInspector<ITestService>();

			// Run twice on one inspector to check that the second lookup fails the same way.
			for (var i = 0; i < 2; i++)
			{
				var ex = Assert.Throws<RemoteException>(() => inspector.OnPrepareCall(Call("Missing")));
				Assert.Equal($"Method 'Missing' not found or not defined in '{typeof(ITestService).FullName}'.", ex.Message);
			}
		}

		[Fact]
		public void BuildsJsonBody()
		{
			var inspector = new OpenAPIInspector<ITestService>();

			Assert.Equal("{\"id\":1,\"tags\":[\"a\"]}", inspector.OnPrepareCall(Call("Send", new { id = 1, tags = new[] { "a" } })));
			// "t" and "r" go to headers, "N" is written as title, and the named argument x takes
			// the place of extra.
			Assert.Equal("{\"title\":\"N\",\"note\":\"O\",\"x\":\"E\"}",
				inspector.OnPrepareCall(Call("store", "t", "r", "N", "O", new ApiCallArgument { Name = "x", Value = "E" })));
			Assert.Equal("{}", inspector.OnPrepareCall(Call("Remove", "5")));
		}

		[Fact]
		public void MergesHeaderParametersWithCallHeaders()
		{
			var call = Call("store", "abc", "t1", "N", "O", "E");
			call.Headers = new Dictionary<string, string> { ["X-Existing"] = "1" };

			new OpenAPIInspector<ITestService>().OnPrepareCall(call);

			// Existing headers stay; Authorization gets the "Bearer " prefix, and trace is keyed
			// by its parameter name.
			Assert.Equal(new Dictionary<string, string> { ["X-Existing"] = "1", ["Authorization"] = "Bearer abc", ["trace"] = "t1" }, call.Headers);
		}

		[Fact]
		public void NullArgumentsAreSkipped()
		{
			var inspector = new OpenAPIInspector<ITestService>();
			// A null id drops the path segment, and a null page drops its query pair.
			var find = Call("find", null, "x", null);
			var store = Call("store", null, null, "N", null, "E");
			store.Headers = new Dictionary<string, string> { ["X-Existing"] = "1" };

			Assert.Equal("{}", inspector.OnPrepareCall(find));
			Assert.Equal("http://host/api/find?q=x", find.Uri);
			// A null body argument stays as JSON null, while null header arguments add no header
			// at all.
			Assert.Equal("{\"title\":\"N\",\"note\":null,\"extra\":\"E\"}", inspector.OnPrepareCall(store));
			Assert.Equal(new Dictionary<string, string> { ["X-Existing"] = "1" }, store.Headers);
			// new object[] { null } passes one null argument, not a null array; a null whole body
			// yields "{}".
			Assert.Equal("{}", inspector.OnPrepareCall(Call("Send", new object[] { null })));
		}

		[Fact]
		public void DecodesReply()
		{
			var inspector = new OpenAPIInspector<ITestService>();
			var call = Call("find");

			var decoded = Assert.IsAssignableFrom<JsonNode>(inspector.OnPreprocessResult(call, "{\"a\":[1,2]}"));
			Assert.Equal(2, (int)decoded["a"][1]);
			Assert.Null(inspector.OnPreprocessResult(call, null));

			// Text that isn't JSON doesn't throw: the result carries the raw text as Result and a
			// RemoteException as Error, read here through reflection.
			var failed = inspector.OnPreprocessResult(call, "not json");
			Assert.Equal("not json", failed.GetType().GetProperty("Result").GetValue(failed));
			Assert.IsType<RemoteException>(failed.GetType().GetProperty("Error").GetValue(failed));
		}

		[Fact]
		public void HookSeesFinalRequestAndMayReplaceBodyAndReply()
		{
			var hook = new Hook();
			var inspector = new OpenAPIInspector<ITestService>(hook);
			var call = Call("Remove", "5");

			Assert.Equal("replaced", inspector.OnPrepareCall(call));
			// The hook sees the verb, the final URI and the body before it replaces that body.
			Assert.Equal(new[] { "Remove http://host/api/5 {}" }, hook.Seen);
			Assert.Equal("from hook", inspector.OnPreprocessResult(call, "hooked"));
			Assert.Equal(3, (int)(JsonNode)inspector.OnPreprocessResult(call, "3"));
		}

		[Fact]
		public void AuthHeaderGoesToHookWhenItHandlesAuth()
		{
			var headers = new Dictionary<string, string> { ["Token"] = "new-" };

			Assert.Equal("new-old", new OpenAPIInspector<ITestService>(new Hook()).OnAuthHeaderReceived(headers, "old"));
			// Without IJsonRPCClientAuthInspector on the hook, or with no hook at all, the auth
			// reply yields null.
			Assert.Null(new OpenAPIInspector<ITestService>(new RequestOnlyHook()).OnAuthHeaderReceived(headers, "old"));
			Assert.Null(new OpenAPIInspector<ITestService>().OnAuthHeaderReceived(headers, "old"));
			Assert.Null(new OpenAPIInspector<ITestService>().GetRequestHeaders());
		}
	}
}
