/// <summary>
/// Kinds of value a JSON node can hold, with None for unset.
/// </summary>
public enum JsonType
{
	None,
	Object,
	Array,
	String,
	Int,
	Long,
	Double,
	Boolean
}
