namespace units
{
	/// <summary>
	/// For anyone who wants to change the speed
	/// </summary>
	public interface ISpeedModifier
	{
		/// <summary>
		/// Factor applied to a unit's speed.
		/// </summary>
		float Modifier { get; }
	}
}
