/*
 * Sends a parameter as an HTTP header named by Name, or by the parameter name, with an optional
 * Prefix set before the value.
 */
using System;

namespace Think.RPC.Client.OpenAPI.Primitives
{
	[AttributeUsage(AttributeTargets.Parameter)]
	public class HeaderAttribute : Attribute
	{
		public string Name { get; }
		public string Prefix { get; }

		public HeaderAttribute()
		{
		}

		public HeaderAttribute(string name)
		{
			Name = name;
		}

		public HeaderAttribute(string name, string prefix)
			: this(name)
		{
			Prefix = prefix;
		}
	}
}
