using UnityEngine;

public enum ProjectileType
{
    /// <summary>
    /// Listed uses are design intent; movement here does not branch on Type.
    /// </summary>
    ProjecticleDynamicSplineTemplate,// fewer colisions, travels to dynamic position, use for small and medium weapons
    ProjecticleSplineTemplate,// fewer colisions, travels towards last known target position, use for small and medium weapons
    ProjectileStaticTemplate,// fast moving, colides on it's way, use for lazers and heavy type weapons
    EarthProjectileTemplate,// used for earth projectiles
    BallisticProjectileTemplate // arcs to a target, good firing anything upwards (incomplete)
}

/// <summary>
/// strictly posible alignment types an implemetation has to choose what it wants.
/// </summary>
public enum AlignmentType
{
    /// <summary>
    /// Once variants set the rotation at launch only; Constant re-aims every frame.
    /// </summary>
    DirectionAlignedOnce,// allign on spawn 
    DirectionAlignedConstant, // allign every frame
    ParentAlignedOnce, // will use the transforms noeded rotation
    None  // aligned flat - often used for inclosed effects like launch and detonate sprites.
}

public class ProjectileTemplate : MonoBehaviour
{
    public AlignmentType Alignment;
    public ProjectileType Type;
    /// <summary>
    /// Units per second, multiplied by the frame time passed to Update.
    /// </summary>
    public float Speed = 0.2f;
    public float Width = 1f;
    public float Height = 1f;
    public Material Material;
    /// <summary>
    /// Random spread on each axis around the aim point; 0 means every shot aims at the same point.
    /// </summary>
    public float TargetOffsetRange;
    public GameObject FireFX;
    public GameObject DeathFX;
    public bool AlignDeathFX = true;
    public int LUTIndex;
}
