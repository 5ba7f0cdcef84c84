/*
 * Describes one decal and keeps its pooled Decal registered with DecalManager while dynamic decals
 * are on. Enabling creates the Decal on first use and adds it to its bucket, disabling removes it,
 * and destroying queues it for return to the pool at the next Sync. init sets the material first
 * so OnEnable can create the decal.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class DecalTemplate : MonoBehaviour
{
    public Material Material;

    public Color Tint = Color.white;

    public float Width = 1.0f;
    public float Height = 1.0f;
    public float MaxHeightFromGround = 5.0f;
    public float ShadowOffset;
    public float Offset = 0.0125f;
    public float StartHeight;
    public float EndHeight;

    public int NumAtlasTextures = 1;
    public int TextureAtlasIndex = -1;
    public int TextureSize = 512;

    public bool FlipUVX;
    public bool FlipUVY;
    public bool IsStatic;

    private Decal m_decal;

    /// <summary>
    /// Reads Material, so it needs Material set before any bucket lookup.
    /// </summary>
    public string BucketName
    {
        get
        {
            return this.Material.name;
        }
    }

    public void OnDisable()
    {
        if (this.m_decal != null)
        {
            DecalManager.Disable(this.m_decal);
        }
    }

    /// <summary>
    /// Does nothing when dynamic decals are off; otherwise the decal is initialized a second time
    /// with the given parent.
    /// </summary>
    public void init(Transform parent, Material material)
    {
        if (InitQualitySettings.UseDynamicDecals == false)
        {
            return;
        }
        this.Material = material;
        OnEnable();
        if (m_decal != null)
        {
            m_decal.Initialize(parent, this);
        }
    }

    public void OnEnable()
    {
        if (this.Material != null && InitQualitySettings.UseDynamicDecals == true)
        {
            // The Decal is kept across disable and enable, so the same pooled instance is re-added
            // instead of taking another.
            if (this.m_decal == null)
            {
                this.m_decal = DecalManager.Create(this);
            }
            DecalManager.Enable(this.m_decal);
        }
    }

    public void OnDestroy()
    {
        if (this.m_decal != null)
        {
            DecalManager.Recycle(this.m_decal);
        }
    }
}
