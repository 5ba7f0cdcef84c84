/*
 * Reflection record for one member: its info, whether it is a field, and its type.
 */
using System;
using System.Reflection;

internal struct PropertyMetadata
{
	public MemberInfo Info;
	public bool IsField;
	public Type Type;
}
