using UnityEngine;

/// <summary>
/// Temporary to help iterate on new projectiles
/// </summary>
public enum ProjectileType
{
	/// <summary>
	/// Selects how projectiles are simulated: on GPU or following on CPU.
	/// </summary>
	GPUOptimized,
	CPUFollow,
}
