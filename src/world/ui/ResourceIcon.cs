/*
 * Places a floating resource marker above a parent object. The constructor picks a marker prefab
 * from the index returned for the cost array, makes an instance, parents it and makes it face the
 * camera. It sits at the parent's rendered height plus an offset, and its inner icon is shifted by
 * a configured offset. show toggles the marker and dipose destroys it.
 */
using System;
using UnityEngine;
using utils;
using rendering;
using settings;

namespace world.ui
{
  public class ResourceIcon
  {
    private GameObject m_parent;
    private GameObject m_obj;

    public ResourceIcon(int[] resources, GameObject parent, float offset, EventDelegate.Callback func)
    {
      // The index picks the prefab: 0 gives plasma, 1 credits, -1 power cell, and any other value
      // credits. For example, index 1 loads "misc:Prefabs/CreditsMarker" with child
      // "Collect_Credits".
      int index = CostUtils.nonZeroIndex(resources);
      UnityEngine.Object res = null;
      string pickupName = null;
      if(index == 0) {
        res = TemplateCache.getTemplate("misc:Prefabs/PlasmaMarker");
        pickupName = "Collect_Plasma";
      } else if(index == 1) {
        res = TemplateCache.getTemplate("misc:Prefabs/CreditsMarker");
        pickupName = "Collect_Credits";
      } else if(index == -1) {
        res = TemplateCache.getTemplate("misc:Prefabs/PowerCellMarker");
        pickupName = "Collect_PowerCell";
      } else {
        res = TemplateCache.getTemplate("misc:Prefabs/CreditsMarker");
        pickupName = "Collect_Credits";
      }

      float renderHeight = parent.renderHeight();
      renderHeight += offset;
      m_obj = (GameObject)GameObject.Instantiate (res);
      m_obj.SetTag ("fx");

      FaceCamera faceCam = m_obj.AddComponent<FaceCamera> ();
      faceCam.RotationParent = parent;
      m_obj.transform.parent = parent.transform;
      // Set after parenting, so the height is in the parent's local space: render height plus
      // offset straight above the parent's origin.
      m_obj.transform.localPosition = new Vector3 (0, renderHeight, 0);

      // The child named for the pickup is moved in world space by the configured building-icon
      // offset.
      Transform icon = m_obj.getTransform(pickupName);
      Vector3 v = icon.position;
      v += ClientSettings.BUILDING_ICON_OFFSET;
      icon.position = v;
    }

    public void show(bool val)
    {
      m_obj.SetActive (val);
    }

    public void dipose()
    {
      GameObject.Destroy(m_obj);
      m_obj = null;
    }
  }
}
