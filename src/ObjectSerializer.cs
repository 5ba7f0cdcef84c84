/*
 * Captures a GameObject tree into serializable fields (name, layer, tag, static flag, mesh,
 * material, bounds scale and children) and rebuilds a new hierarchy from them. The constructor
 * recurses into each child, and Deserialize recurses the same way, parenting each rebuilt child
 * under its rebuilt parent. Meshes are stored in world space, so the rebuilt objects get no
 * transform data.
 */
using UnityEngine;

[System.Serializable]
public class ObjectSerializer : ISerializer
{
	[SerializeField]
	private string m_key;
	
	public ObjectSerializer()
	{
	}
	
	[SerializeField]
	private int m_layer;
	[SerializeField]
	private string m_tag;
	[SerializeField]
	private bool m_static;
	
	public ObjectSerializer(GameObject gameObject)
	{
		Key = gameObject.name;
		m_layer = gameObject.layer;
		m_tag = gameObject.tag;
		m_static = gameObject.isStatic;
		// Strips the " (Instance)" suffix so the rebuilt object gets the base name.
		if (Key.Contains(" (Instance)")) {
			Key = Key.Substring(0, Key.IndexOf(" (Instance)"));
		}
		
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		
		if (mf != null) {
			m_mesh = new MeshSerializer(mf);
		}
		
		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
		
		if (mr != null) {
			m_material = new MaterialSerializer(mr);
		}
		
		MeshBoundOverride mbo = gameObject.GetComponent<MeshBoundOverride>();
		if (mbo != null) {
			BoundsScale = mbo.BoundsScale;
		}
		else {
			// 1 means unchanged; Deserialize only touches bounds when the value differs from 1.
			BoundsScale = 1f;
		}
		
		if (gameObject.transform.childCount > 0) {
			m_children = new ObjectSerializer[gameObject.transform.childCount];
			
			for (int i = 0; i < gameObject.transform.childCount; ++i) {
				m_children[i] = new ObjectSerializer(gameObject.transform.GetChild(i).gameObject);
			}
		}
	}
	
	public string Key
	{
		get
		{
			return m_key;
		}
		set
		{
			m_key = value;
		}
	}
	
	[SerializeField]
	public float BoundsScale;
	
	[SerializeField]
	private MeshSerializer m_mesh;
	
	[SerializeField]
	private MaterialSerializer m_material;
	
	[SerializeField]
	private ObjectSerializer[] m_children;
	
	public GameObject Deserialize()
	{
		GameObject goOut = new GameObject();
		goOut.name = Key;
		goOut.layer = m_layer;
		goOut.tag = m_tag;
		goOut.isStatic = m_static;
		
		if (m_mesh != null) {
			// The renderer is added only when a mesh exists, so a saved material without a mesh is
			// not applied.
			m_mesh.Deserialize(ref goOut);
			MeshRenderer mr = goOut.AddComponent<MeshRenderer>();
			// A material is only saved for objects that had a MeshRenderer.
			if (m_material != null) {
				mr.material = m_material.Deserialize();
				if (mr.material.shader.name == "Custom/Multiply") {
					// Objects whose material uses the Custom/Multiply shader get this fixed render
					// queue.
					mr.material.renderQueue = 2090;
				}
			}
		}
		
		if (m_children != null) {
			for (int i = 0; i < m_children.Length; ++i) {
				GameObject child = m_children[i].Deserialize();
				child.transform.parent = goOut.transform;
			}
		}
		
		// Children are already rebuilt here, so their bounds are scaled again by this factor after
		// their own; for example, a 2×2×2 box with BoundsScale 1.5 becomes 3×3×3 around the same
		// centre.
		if (BoundsScale != 1f) {
			MeshFilter[] mfs = goOut.GetComponentsInChildren<MeshFilter>();
			
			foreach (MeshFilter mf in mfs) {
				mf.mesh.bounds = new Bounds(mf.mesh.bounds.center, mf.mesh.bounds.size * BoundsScale);
			}
		}
		
		return goOut;
	}
}
