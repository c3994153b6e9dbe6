/*
 * Selects how far NoahSerializer.Deserialize parses; each later value also does the work of the
 * ones before it.
 */
namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// Enumeration indicating the target of deserialization, used in
	/// the NoahSerializer class
	/// </summary>
	public enum DeserializationType
	{
		Token,
		Info,
		Item,
		Debug
	}
}
