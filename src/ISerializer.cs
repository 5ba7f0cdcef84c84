/// <summary>
/// Defines the required properties for a class to be json serialized.
/// </summary>
public interface ISerializer
{
	#region Properties
	
	string Key
	{
		get;
		set;
	}
	
	#endregion Properties
}
