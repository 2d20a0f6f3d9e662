/*
 * Defines a key/value callback delegate and whether an option takes no, an optional or a required
 * value.
 */
using System.Security.Permissions;

namespace Mono.Options
{
	public delegate void OptionAction<TKey, TValue> (TKey key, TValue value);

	public enum OptionValueType {
		None, 
		Optional,
		Required,
	}
}
