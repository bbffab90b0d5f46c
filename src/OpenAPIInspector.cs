/*
 * Turns calls on the service type T into REST requests and decodes their JSON replies.
 * GetMethodInfo reflects over T's methods and parameter markers once per call name and caches the
 * result, a miss included. OnPrepareCall uses that result to rewrite the call's URI, verb, headers
 * and Accept/ContentType, and returns the JSON body. OnPreprocessResult decodes the reply, and the
 * optional IOpenAPIInspector hook sees the final body and each raw reply first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using Think.Json;
using Think.Mapper;
using Think.RPC.Client.OpenAPI.Base;
using Think.RPC.Client.OpenAPI.Primitives;
using Think.RPC.Client.Primitives;

namespace Think.RPC.Client.OpenAPI
{
	public class OpenAPIInspector<T> : IJsonRPCClientInspector, IJsonRPCClientAuthInspector
	{
		#region Fields

		private readonly Type _type;
		private readonly IOpenAPIInspector _inspector;
		/// <summary>
		/// Keyed by the call's method name; a null value records a name not found on T, so later
		/// lookups skip reflection and still return null.
		/// </summary>
		private readonly IDictionary<string, OpenApiMethodInfo> _methodsCache = new Dictionary<string, OpenApiMethodInfo>();

		#endregion

		#region Constructor

		public OpenAPIInspector(IOpenAPIInspector inspector = null)
		{
			_type = typeof(T);
			_inspector = inspector;
		}

		#endregion

		public IEnumerable<KeyValuePair<string, string>> GetRequestHeaders()
		{
			return null;
		}

		/// <summary>
		/// Matches the call name against OperationContract names first, then against CLR method
		/// names; neither loop stops early, so the last match wins. Each parameter takes its role
		/// from the first marker found in the order header, path, query, payload, and unmarked
		/// parameters go into the body.
		/// </summary>
		private OpenApiMethodInfo GetMethodInfo(ApiCall call)
		{
			if (_methodsCache.ContainsKey(call.Method))
			{
				return _methodsCache[call.Method];
			}

			var methods = _type.GetMethods();

			MethodInfo method = null;

			foreach (var info in methods)
			{
				var attr = info.GetCustomAttribute<OperationContractAttribute>();
				if (attr != null && call.Method.Equals(attr.Name))
				{
					method = info;
				}
			}

			if (method == null)
			{
				foreach (var info in methods)
				{
					if (call.Method.Equals(info.Name))
					{
						method = info;
					}
				}
			}

			if (method == null)
			{
				_methodsCache.Add(call.Method, null);
				return null;
			}

			var methodInfo = new OpenApiMethodInfo { RealMethodName = method.Name };

			var methodAttr = method.GetCustomAttribute<HttpMethodAttribute>();
			if (methodAttr != null)
			{
				methodInfo.HttpMethod = methodAttr.Method;
			}

			var appendNameAttr = method.GetCustomAttribute<AppendMethodNameAttribute>();
			methodInfo.AppendName = (appendNameAttr != null);

			methodInfo.OperationContract = method.GetCustomAttribute<OperationContractAttribute>();

			var index = 0;
			var parameters = method.GetParameters();
			foreach (var parameter in parameters)
			{
				var paramInfo = new OpenApiMethodInfo.OpenApiParamInfo { Index = index++, RealParamName = parameter.Name };

				var headerAttr = parameter.GetCustomAttribute<HeaderAttribute>();
				var queryPathAttr = parameter.GetCustomAttribute<QueryPathAttribute>();
				var queryParamAttr = parameter.GetCustomAttribute<QueryParamAttribute>();
				var objectPropAttr = parameter.GetCustomAttribute<PayloadPropertyAttribute>();

				if (headerAttr != null)
				{
					paramInfo.Type = OpenApiMethodInfo.OpenApiParamInfo.ParamType.Header;
					paramInfo.Name = headerAttr.Name ?? paramInfo.RealParamName;
					paramInfo.Prefix = headerAttr.Prefix;
				}
				else if (queryPathAttr != null)
				{
					paramInfo.Type = OpenApiMethodInfo.OpenApiParamInfo.ParamType.Path;
				}
				else if (queryParamAttr != null)
				{
					paramInfo.Type = OpenApiMethodInfo.OpenApiParamInfo.ParamType.Query;
					paramInfo.Name = queryParamAttr.Name ?? paramInfo.RealParamName;
				}
				else if (objectPropAttr != null)
				{
					paramInfo.Type = OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object;
					paramInfo.Name = objectPropAttr.Name ?? paramInfo.RealParamName;
				}
				else
				{
					paramInfo.Type = OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object;
					paramInfo.Name = paramInfo.RealParamName;
				}

				methodInfo.Parameters.Add(paramInfo);
			}

			_methodsCache.Add(call.Method, methodInfo);
			return methodInfo;
		}

		public string OnPrepareCall(ApiCall call)
		{
			if (!call.Uri.EndsWith("/"))
			{
				call.Uri += "/";
			}

			var methodInfo = GetMethodInfo(call);
			if (methodInfo == null)
				throw new RemoteException($"Method '{call.Method}' not found or not defined in '{_type.FullName}'.");

			if (methodInfo.AppendName)
			{
				if (!call.Uri.EndsWith("/"))
				{
					call.Uri += "/";
				}

				call.Uri = call.Uri + (methodInfo.OperationContract?.Action ?? methodInfo.OperationContract?.Name ?? call.Method);
			}

			var param = "{}";

			if (methodInfo.HttpMethod.HasValue)
			{
				call.HttpMethod = methodInfo.HttpMethod.ToString();
			}

			// With no body parameters and no verb marker the call becomes GET with a "{}" body; a
			// verb marker without body parameters falls to the else branch, which serializes an
			// empty object.
			if (methodInfo.Parameters.Count(x => x.Type == OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object) == 0 && methodInfo.HttpMethod == null)
			{
				call.HttpMethod = HttpMethodAttribute.HttpMethod.GET.ToString();
			}
			else
			{
				// A single body parameter is sent as its own JSON, not wrapped in an object; a
				// null value leaves the body as "{}".
				if (methodInfo.Parameters.Count(x => x.Type == OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object) == 1)
				{
					var objParam = methodInfo.Parameters.Single(x => x.Type == OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object);
					if (call.Arguments[objParam.Index].Value != null)
					{
						param = SimpleJson.SerializeObject(call.Arguments[objParam.Index].Value);
					}
				}
				else
				{
					// Several body parameters become one JSON object keyed by the call's argument
					// name, then the marker name, then param_ plus the index.
					IDictionary<string, object> objParam = new SimpleExpando();

					foreach (var paramInfo in methodInfo.Parameters.Where(x => x.Type == OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object))
					{
						var name = call.Arguments[paramInfo.Index].Name ?? paramInfo.Name ?? string.Format("param_{0}", paramInfo.Index);

						objParam[name] = call.Arguments[paramInfo.Index].Value;
					}

					param = SimpleJson.SerializeObject(objParam);
				}
			}

			Dictionary<string, string> headers = null;

			var queryParams = string.Empty;

			foreach (var paramInfo in methodInfo.Parameters.Where(x => x.Type != OpenApiMethodInfo.OpenApiParamInfo.ParamType.Object))
			{
				var name = call.Arguments[paramInfo.Index].Name ?? paramInfo.Name ?? string.Format("param_{0}", paramInfo.Index);
				var value = call.Arguments[paramInfo.Index].Value;

				// Null arguments are skipped, so a null path argument drops its segment and later
				// segments move up one place.
				if (value == null)
				{
					continue;
				}

				switch (paramInfo.Type)
				{
					case OpenApiMethodInfo.OpenApiParamInfo.ParamType.Query:
						{
							// Only the value is URL-encoded and the name goes in as is; the string
							// is held back so that path segments added later in this loop land
							// before the "?".
							queryParams += (queryParams.Length == 0 ? "?" : "&") + name + "=" + WebUtility.UrlEncode(value.ToString());
							break;
						}

					case OpenApiMethodInfo.OpenApiParamInfo.ParamType.Path:
						{
							if (!call.Uri.EndsWith("/"))
							{
								call.Uri += "/";
							}
							call.Uri += Uri.EscapeDataString(value.ToString());
							break;
						}

					case OpenApiMethodInfo.OpenApiParamInfo.ParamType.Header:
						{
							// The call's existing headers are copied on the first non-null header
							// argument, and the merged set replaces call.Headers only in that
							// case.
							if (headers == null)
							{
								headers = new Dictionary<string, string>();
								if (call.Headers != null)
								{
									foreach (var header in call.Headers)
									{
										headers.Add(header.Key, header.Value);
									}
								}
							}
							// Prefix and value are joined by a space: prefix "Bearer" and value
							// "abc" give "Bearer abc".
							if (paramInfo.Prefix != null)
							{
								headers[name] = string.Format("{0} {1}", paramInfo.Prefix, value);
							}
							else
							{
								headers[name] = value.ToString();
							}

							break;
						}
				}
			}

			if (call.HttpMethod == "GET")
			{
				call.Accept = "application/json";
				call.ContentType = null;
			}

			if (queryParams.Length > 0)
			{
				call.Uri += queryParams;
			}

			if (headers != null)
			{
				call.Headers = headers;
			}

			// The hook runs last, so it sees the final URI and body; only the body it returns is
			// used.
			if (_inspector != null)
			{
				param = _inspector.Request(call.Method, call.Uri, param);
			}

			return param;
		}

		/// <summary>
		/// A non-null hook result is returned as is; otherwise the text is parsed as JSON. A null
		/// reply gives null, and a parse failure returns an object holding the raw text and the
		/// error instead of throwing.
		/// </summary>
		public object OnPreprocessResult(ApiCall call, string res)
		{
			if (_inspector != null)
			{
				var r = _inspector.Response(call.Method, call.Uri, res);
				if (r != null)
				{
					return r;
				}
			}

			try
			{
				if (res != null)
				{
					return SimpleJson.DeserializeObject(res);
				}
			}
			catch (Exception ex)
			{
				return new
				{
					Result = res,
					Error = new RemoteException(ex)
				};
			}

			return null;
		}

		/// <summary>
		/// Returns null when there is no hook or the hook doesn't also handle auth headers.
		/// </summary>
		public string OnAuthHeaderReceived(IDictionary<string, string> responseHeaders, string currentAuthHeaderValue)
		{
			return (_inspector as IJsonRPCClientAuthInspector)?.OnAuthHeaderReceived(responseHeaders, currentAuthHeaderValue);
		}
	}
}
