/*
 * Marks a parameter as body content; Name is its key when several parameters share the body.
 */
using System;

namespace Think.RPC.Client.OpenAPI.Primitives
{
	[AttributeUsage(AttributeTargets.Parameter)]
	public class PayloadPropertyAttribute : Attribute
	{
		public string Name { get; }

		public PayloadPropertyAttribute()
		{
		}

		public PayloadPropertyAttribute(string name)
		{
			Name = name;
		}
	}
}
