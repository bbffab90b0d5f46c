/*
 * Sends a parameter as a query-string pair named by Name, or by the parameter's own name.
 */
using System;

namespace Think.RPC.Client.OpenAPI.Primitives
{
	[AttributeUsage(AttributeTargets.Parameter)]
	public class QueryParamAttribute : Attribute
	{
		public string Name { get; }

		public QueryParamAttribute()
		{
		}

		public QueryParamAttribute(string name)
		{
			Name = name;
		}
	}
}
