/// <summary>
/// Blending modes an element can use: alpha, additive, multiply or opaque.
/// </summary>
public enum BlendMode
{
	Alpha,
	Additive,
	Multiply,
	Opaque
}
