/*
 * Makes the request URI end with the operation's action, contract name or call name.
 */
using System;

namespace Think.RPC.Client.OpenAPI.Primitives
{
	[AttributeUsage(AttributeTargets.Method)]
	public class AppendMethodNameAttribute : Attribute
	{
	}
}
