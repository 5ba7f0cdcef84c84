/*
 * Groups child mesh filters by shared material name into GPUSkinInstance objects, registers each
 * filter as a bone of its skin, and draws each skin with a translation-only world matrix. Start
 * disables the component, so Update runs only if it is enabled again. SetActive also switches
 * animation culling so the hidden child renderers do not stop the animation while skins are drawn.
 */
using System.Collections.Generic;
using UnityEngine;


public class GPUSkin : MonoBehaviour
{
	public bool Active = true;
	
	private int m_numSkins = 0;
	private const int MAX_BONE_LIMIT = 17;
	private GPUSkinInstance[] m_skinCache;
	
	private Bounds m_renderBounds;
	private Animation m_animation;
	
	public Bounds RenderBounds
    {
		get { return m_renderBounds; }
		set { m_renderBounds = value; }
	}
	private Matrix4x4 m_worldMatrix = Matrix4x4.identity;
	private Vector3 m_previousWorldPos;
	
	/// <summary>
	/// Prefixes each skin's name, so SetTemplateName must run before Init to take effect.
	/// </summary>
	private string m_name = string.Empty;
	
	private void Start()
	{
		this.enabled = false;
	}
	
	public void Init()	
	{
		var skins = new Dictionary<string, GPUSkinInstance>();
		
		MeshFilter[]  filters = GetComponentsInChildren<MeshFilter>();
		
		m_animation = gameObject.GetComponentInChildren<Animation>();
		
		// bin the various skins by their material name.
		foreach(MeshFilter mf in filters)
		{
			if(!skins.ContainsKey(mf.renderer.sharedMaterial.name))
			{
				
				// new skin
				skins.Add(mf.renderer.sharedMaterial.name, 
						  new GPUSkinInstance( m_name + "." + mf.renderer.sharedMaterial.name) );
				m_numSkins ++;
			}
			
			// Child renderers are hidden when Active because the skins draw them instead.
			mf.renderer.enabled = !Active;
			
			// bind the bones for this skin
			skins[mf.renderer.sharedMaterial.name].RegisterBone( mf );
		}
		
		// next finalize the registered skins
		int counter = 0;
		m_skinCache = new GPUSkinInstance[skins.Count];
		foreach( GPUSkinInstance skinInstance in skins.Values)
		{
			skinInstance.FinalizeCache();
			m_skinCache[counter++] =  skinInstance;
		}
		
		SetActive(true);
	}
	
	private void Update()
	{
		// only recalculate world matrix if we need to
        Vector3 worldPos = gameObject.transform.position;
		// Only position is tracked; rotation and scale are ignored, and the bounds centre follows
		// the position.
		if( m_previousWorldPos != worldPos)
		{
			m_previousWorldPos = worldPos;
			
            Quaternion identity = Quaternion.identity; 

			m_renderBounds.center = worldPos;
			m_worldMatrix = Matrix4x4.TRS(worldPos, identity, Vector3.one);
		}
	}

	private void OnDestroy()
	{
		
	}
	
	public void SetTemplateName(string name)
	{
		m_name = name;
	}
	
	public void SetActive(bool isActive)
	{
		// The Active field gates the request, so with Active false every skin is set inactive.
		// Init itself calls SetActive(true) when the cache is built here.
		isActive = isActive && Active;
		
		if(m_skinCache == null)
		{
			Init();
		}
		
		foreach(GPUSkinInstance skin in m_skinCache)
		{
			skin.SetActive(isActive);
		}
		
		if(m_animation != null)
		{
			if(isActive)
			{
				// AlwaysAnimate keeps bones moving even though the child renderers are hidden;
				// BasedOnRenderers would judge those hidden renderers.
				m_animation.cullingType = AnimationCullingType.AlwaysAnimate;
			}
			else
			{
				m_animation.cullingType = AnimationCullingType.BasedOnRenderers;
			}
		}
	}
	
	
	public void Draw()
	{
		if(Active)
		{
			// Needs Init or SetActive to have run so m_skinCache exists.
			foreach(GPUSkinInstance skin in m_skinCache)
			{
				skin.Draw(m_worldMatrix);
			}
		}
	}
}
