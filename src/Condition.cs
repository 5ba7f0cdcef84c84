/// <summary>
/// Context states: inside an array or object, at a property or not, or at a value.
/// </summary>
internal enum Condition
{
	InArray,
	InObject,
	NotAProperty,
	Property,
	Value
}
