/*
 * Stand-in for the maker's dynamic object (Think.Mapper): a string-keyed bag of values that
 * SimpleJson writes as one JSON object.
 */
using System.Collections.Generic;

namespace Think.Mapper
{
	public class SimpleExpando : Dictionary<string, object>
	{
	}
}
