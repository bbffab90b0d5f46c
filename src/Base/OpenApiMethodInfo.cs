/*
 * Holds what reflection found for one service method: its HTTP verb, whether its name is appended
 * to the URI, and for each parameter its position, wire name, role and optional header prefix.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Think.RPC.Client.OpenAPI.Primitives;

namespace Think.RPC.Client.OpenAPI.Base
{
	class OpenApiMethodInfo
	{
		public bool AppendName { get; internal set; }

		public string RealMethodName { get; internal set; }

		public HttpMethodAttribute.HttpMethod? HttpMethod { get; internal set; }

		public OperationContractAttribute OperationContract { get; internal set; }

		public IList<OpenApiParamInfo> Parameters { get; internal set; } = new List<OpenApiParamInfo>();

		internal class OpenApiParamInfo
		{
			/// <summary>
			/// Position in the argument list, used to pick this parameter's value out of the call's
			/// arguments.
			/// </summary>
			public int Index { get; internal set; }
			public string RealParamName { get; internal set; }
			public string Name { get; internal set; }
			public ParamType Type { get; internal set; }
			public string Prefix { get; internal set; }

			public enum ParamType
			{
				Object,
				Query,
				Path,
				Header
			}
		}
	}
}
