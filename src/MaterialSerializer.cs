/*
 * Stores a mesh renderer's shared material name and later resolves it through the material cache,
 * trying the zone material path first and then the props path.
 */
using UnityEngine;

[System.Serializable]
public class MaterialSerializer
{
	[SerializeField]
	private string materialName;
	
	public MaterialSerializer(MeshRenderer meshRenderer)
	{
		if (meshRenderer != null) {
			materialName = meshRenderer.sharedMaterial.name;
			// Cuts the name at the first " (Instance)" so only the base material name is stored.
			if (materialName.Contains(" (Instance)")) {
				materialName = materialName.Substring(0, materialName.IndexOf(" (Instance)"));
			}
		}
	}
	
	public Material Deserialize()
	{
		Material mat = null;
		mat = utils.MaterialCache.getMaterial("World/Zones/Default/Materials/" + materialName, true);
		if (mat == null) {
			mat = utils.MaterialCache.getMaterial("props:Materials/" + materialName, true);
		}
		return mat;
	}
}
