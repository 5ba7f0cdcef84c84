/// <summary>
/// Token kinds a JSON reader reports: structure markers, property names and scalar values.
/// </summary>
public enum JsonToken
{
	None,
	ObjectStart,
	PropertyName,
	ObjectEnd,
	ArrayStart,
	ArrayEnd,
	Int,
	Long,
	Double,
	String,
	Boolean,
	Null
}
