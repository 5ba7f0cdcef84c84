/*
 * Contract for a JSON value node that is also a dictionary, list and ordered dictionary, so one
 * object can stand for any JSON type. The Is flags report the type it holds, the Get and Set pairs
 * read or replace the value and type, and ToJson writes it out.
 */
using LitJson;
using System.Collections;
using System.Collections.Specialized;

/// <summary>
/// Adds IJsonSerializable semantics to existing IDictionary implementations.
/// </summary>
public interface IJsonWrapper : IDictionary, IList, IOrderedDictionary
{
	#region Properties

	bool IsArray { get; }

	bool IsBoolean { get; }

	bool IsDouble { get; }

	bool IsInt { get; }

	bool IsLong { get; }

	bool IsObject { get; }

	bool IsString { get; }

	#endregion Properties

	#region Methods

	bool GetBoolean();
	double GetDouble();
	int GetInt();

	JsonType GetJsonType();
	void SetJsonType(JsonType type);

	long GetLong();

	string GetString();

	void SetBoolean(bool val);
	void SetDouble(double val);
	void SetInt(int val);
	void SetLong(long val);
	void SetString(string val);

	string ToJson();
	void ToJson(JsonWriter writer);

	#endregion Methods
}
