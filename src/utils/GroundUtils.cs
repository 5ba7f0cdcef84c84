/*
 * Converts screen input into world positions and objects. It projects a screen point onto the y =
 * 0 ground plane, finds the nearest buildable grid cell around a position, and picks colliders
 * under a screen point. All picking starts from a ray through Camera.main, so a main camera must
 * exist. getNearestObject ranks hits by their distance to a supplied ground position, while
 * getObject returns the first hit only.
 */
using System;
using settings;
using UnityEngine;
using world;

namespace utils
{
    public class GroundUtils
    {
        /// <summary>
        /// A horizontal plane through the world origin with its normal pointing up.
        /// </summary>
        private static Plane m_groundPlane = new Plane( Vector3.up, Vector3.zero);
        
		public static Vector3 getGroundPosition(Vector3 screenPos)
		{
			Ray ray = Camera.main.ScreenPointToRay(screenPos);
			
			float distance = 0;
			// Raycast fails when the ray is parallel to the plane or the plane lies behind the
			// camera. The zero vector returned then cannot be told apart from a real hit at the
			// origin.
			if ( m_groundPlane.Raycast(ray, out distance) )
			{
				return ray.GetPoint(distance);
			}
			
			return Vector3.zero;
		}
        /// <summary>
        /// Searches square rings of growing radius around the truncated ground position for the
        /// first cell that validForBuild accepts. Each ring checks the +z row, the -z row, the +x
        /// column and the -x column, in that order. The radius stops just below the larger grid
        /// dimension, and if nothing fits the result is the zero vector. At radius 0 the start cell
        /// is checked four times.
        /// </summary>
        public static Vector3 getClearAreaForBuild(Vector3 groundPos, ObjectTemplate template, Quaternion rotation, int size)
        {
            // The cast truncates toward zero, so -0.5 maps to cell 0.
            int groundX = (int) groundPos.x;
            int groundZ = (int) groundPos.z;

            int distCount = 0;
            int maxDist = (int)Mathf.Max(WorldGrid.instance.Size.x, WorldGrid.instance.Size.y);
            while (distCount < maxDist)
            {
                int z = groundZ + distCount;
                for (int x = groundX - distCount; x <= groundX + distCount; x++)
                {
                    if (WorldGrid.instance.validForBuild(-1, template, x, z, rotation,size))
                    {
                        return new Vector3(x, 0.0f, z);
                    }
                }
                z = groundZ - distCount;
                for (int x = groundX - distCount; x <= groundX + distCount; x++)
                {
                    if (WorldGrid.instance.validForBuild(-1, template, x, z, rotation, size))
                    {
                        return new Vector3(x, 0.0f, z);
                    }
                }

                int x1 = groundX + distCount;
                for (z = groundZ - distCount; z <= groundZ + distCount; z++)
                {
                    if (WorldGrid.instance.validForBuild(-1, template, x1, z, rotation, size))
                    {
                        return new Vector3(x1, 0.0f, z);
                    }
                }
                x1 = groundX - distCount;
                for (z = groundZ - distCount; z <= groundZ + distCount; z++)
                {
                    if (WorldGrid.instance.validForBuild(-1, template, x1, z, rotation, size))
                    {
                        return new Vector3(x1, 0.0f, z);
                    }
                }

                distCount++;
            }

            return Vector3.zero;
        }

        public static GameObject getNearestObject(Vector3 screenPos, Vector3 groundPos, float pickRadius, bool mechsOnly)
        {
            Ray ray = Camera.main.ScreenPointToRay(screenPos);

			// A near-zero radius switches from a sphere sweep that reaches 500 units to a plain
			// ray of unlimited length.
			if ( Math.Abs(pickRadius) > 0.0001f )
			{
		        // Int32.MaxValue sets every layer bit except layer 31.
		        int unitLayerMask = (mechsOnly == true) ? (1 << NGUIUtils.LAYER_MECH) : (Int32.MaxValue);
		        RaycastHit[] hitResults = Physics.SphereCastAll(ray, pickRadius, 500f, unitLayerMask);
		        if (hitResults.Length > 0)
		        {
		            // The winner is the hit whose object's transform lies closest to groundPos,
		            // not the hit nearest the camera.
		            return getNearestObjectFromGroundPos(ref groundPos, ref hitResults);
		        }
			}
			else 
			{
				RaycastHit[] hitResults = Physics.RaycastAll(ray);
				if (hitResults.Length > 0) 
				{
					return getNearestObjectFromGroundPos(ref groundPos, ref hitResults);
				}
				
			}

            return null;
        }

        private static GameObject getNearestObjectFromGroundPos(ref Vector3 groundPosition, ref RaycastHit[] hitResults) 
		{
            float nearest = float.MaxValue;
            GameObject nearestObject = null;
            foreach (RaycastHit hit in hitResults)
            {
                GameObject baseHitObject = hit.collider.gameObject;

                float d = Vector3.Distance(groundPosition, baseHitObject.transform.position);
                if (d < nearest)
                {
                    nearest = d;
                    nearestObject = baseHitObject;
                }
            }

            return nearestObject;
        }
		
		/// <summary>
		/// Returns only the first object hit. When ignoreMechs is set, the bit of the layer named
		/// "mech" is cleared from the mask, which already omits layer 31.
		/// </summary>
		public static GameObject getObject(Vector3 screenPos, float pickRadius, bool ignoreMechs)
		{
			Ray ray = Camera.main.ScreenPointToRay(screenPos);			
			RaycastHit hit;
			if (pickRadius != 0)
			{
                int unitLayerMask = int.MaxValue;
		        if (ignoreMechs)
		        {
			        int mechLayer = LayerMask.NameToLayer("mech");
			        unitLayerMask &= ~(1 << mechLayer);
		        }
		        if (Physics.SphereCast(ray, pickRadius, out hit, 500f, unitLayerMask))
		        {
                    return hit.collider.gameObject;
		        }
			}
			else
			{
				if (Physics.Raycast(ray, out hit))
				{
                    return hit.collider.gameObject;
				}
				
			}
			return null;
		}
    }
}
