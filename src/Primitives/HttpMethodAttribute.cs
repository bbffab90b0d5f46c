/*
 * Sets the HTTP verb; without it, a method with no body parameters is sent as GET.
 */
using System;

namespace Think.RPC.Client.OpenAPI.Primitives
{
	[AttributeUsage(AttributeTargets.Method)]
	public class HttpMethodAttribute : Attribute
	{
		public enum HttpMethod
		{
			GET,
			PUT,
			POST,
			DELETE
		}

		public HttpMethod Method { get; }

		public HttpMethodAttribute(HttpMethod method)
		{
			Method = method;
		}
	}
}
