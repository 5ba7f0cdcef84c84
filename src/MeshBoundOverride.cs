using UnityEngine;

// Marks an object whose mesh bounds are grown by BoundsScale about their centre when it is
// rebuilt (ObjectSerializer), so that a mesh scaled by its shader is not culled too early.
public class MeshBoundOverride : MonoBehaviour
{
	public float BoundsScale = 1f;
}
