/*
 * Does the host's part for one call: builds it from the command line as a JSON-RPC client would,
 * lets OpenAPIInspector shape it into a REST request, sends that, and prints the decoded reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.ServiceModel;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Think.RPC.Client.OpenAPI;
using Think.RPC.Client.OpenAPI.Primitives;
using Think.RPC.Client.Primitives;

namespace Example
{
	/// <summary>
	/// Parameter attributes say where each argument lands in the REST request; unattributed
	/// parameters go into the JSON body by name.
	/// </summary>
	public interface IItemService
	{
		object Items([QueryPath] string category, [QueryParam("q")] string text);

		[HttpMethod(HttpMethodAttribute.HttpMethod.POST), AppendMethodName, OperationContract(Name = "create", Action = "items")]
		object Create([Header("Authorization", "Bearer")] string token, [PayloadProperty("title")] string name, string note);

		[HttpMethod(HttpMethodAttribute.HttpMethod.PUT)]
		object Update([QueryPath] string id, string item);

		[HttpMethod(HttpMethodAttribute.HttpMethod.DELETE)]
		object Remove([QueryPath] string id);
	}

	public static class Program
	{
		public static async Task<int> Main(string[] args)
		{
			// The base URI and method name are required; exit code 2 marks a usage error.
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: dotnet run --project example -- BASE_URI METHOD [ARG...]");
				return 2;
			}

			// Starts as a JSON-RPC POST; OnPrepareCall may change the verb, Uri, Accept,
			// ContentType and Headers.
			var call = new ApiCall { Uri = args[0], Method = args[1], HttpMethod = "POST", ContentType = "application/json" };
			for (var i = 2; i < args.Length; i++)
			{
				// Every argument is a positional string, so Items takes category, then text.
				call.Arguments.Add(new ApiCallArgument { Value = args[i] });
			}

			var inspector = new OpenAPIInspector<IItemService>();
			string body;
			try
			{
				// Rewrites call in place and returns the body, so the lines below must read call
				// after this.
				body = inspector.OnPrepareCall(call);
			}
			catch (RemoteException ex)
			{
				// An unknown method name surfaces as RemoteException; exit code 1.
				Console.Error.WriteLine(ex.Message);
				return 1;
			}

			Console.WriteLine($"{call.HttpMethod} {call.Uri}");
			Console.WriteLine($"Accept: {call.Accept}, ContentType: {call.ContentType}");
			// Headers stays null when no header parameter filled it.
			var headers = call.Headers ?? new Dictionary<string, string>();
			foreach (var header in headers)
			{
				Console.WriteLine($"{header.Key}: {header.Value}");
			}
			Console.WriteLine(body);

			var request = new HttpRequestMessage(new HttpMethod(call.HttpMethod), call.Uri);
			if (call.Accept != null)
			{
				request.Headers.Accept.ParseAdd(call.Accept);
			}
			foreach (var header in headers)
			{
				// Skips value parsing, so a value such as "Bearer abc" goes out as given.
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			// A GET sends no body; the inspector returns "{}" and clears ContentType for it.
			if (call.HttpMethod != "GET")
			{
				request.Content = new StringContent(body, Encoding.UTF8, call.ContentType);
			}

			using var client = new HttpClient();
			// The body is read whatever the status code, so error replies are decoded too.
			var reply = await (await client.SendAsync(request)).Content.ReadAsStringAsync();
			var result = inspector.OnPreprocessResult(call, reply);
			var readable = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };
			// JSON results print indented; anything else, such as a hook's value or a failure
			// object, prints through its ToString.
			Console.WriteLine($"Reply: {(result as JsonNode)?.ToJsonString(readable) ?? result}");
			return 0;
		}
	}
}
