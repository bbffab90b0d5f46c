/*
 * Appends the parameter's URL-encoded value to the URI as one path segment.
 */
using System;

namespace Think.RPC.Client.OpenAPI.Primitives
{
	[AttributeUsage(AttributeTargets.Parameter)]
	public class QueryPathAttribute : Attribute
	{
	}
}
