/*
 * Turns the object each frame so its forward points along the camera's forward when screen
 * aligned, or toward the camera otherwise. The rotation is recomputed only when that direction or
 * the object's position changes. A WorldDispatcher rotation event for RotationParent clears the
 * cached direction, forcing a new rotation on the next Update.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using world;

namespace rendering
{
    public class FaceCamera : MonoBehaviour
    {
        /// <summary>
        /// If this parameter is defined, then rotating objects
        /// will be ignored to avoid flickering.
        /// </summary>
        public GameObject RotationParent { get; set; }

        public bool IsScreenAligned;
        private Transform m_cameraTransform;
        private Vector3 m_lastRay;
        private Vector3 m_lastPosition;

        private void Start()
        {
            this.useGUILayout = false;
            this.m_lastRay = Vector3.zero;
            // The main camera is cached once, so a later change of main camera is not followed.
            this.m_cameraTransform = Camera.main.transform;
            m_lastPosition = gameObject.transform.position;
            // Applies the rotation at once rather than waiting for the first frame.
            Update();

            if (WorldDispatcher.instance != null)
            {
                WorldDispatcher.instance.OnObjectRotating += onObjectRotating;
            }
        }
    
        private void Update()
        {
            Vector3 ray;

            // If we wish to align the sprite directly with the camera.
            if (IsScreenAligned)
            {
                ray = this.m_cameraTransform.forward;
            }
            else
            {
                ray = m_cameraTransform.position - gameObject.transform.position;
            }
    
            // Skips LookRotation when nothing moved; a rotation applied to the object from
            // elsewhere would not be undone without the event below.
            if (m_lastRay != ray || m_lastPosition != gameObject.transform.position)
            {
                Quaternion rot = Quaternion.LookRotation(ray);
                gameObject.transform.rotation = rot;
    
                m_lastRay = ray;
                m_lastPosition = gameObject.transform.position;
            }
        }

        private void OnDestroy()
        {
            if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnObjectRotating != null)
            {
                WorldDispatcher.instance.OnObjectRotating -= onObjectRotating;
            }
        }

        private void onObjectRotating(GameObject rotatedGo)
        {
            if (this.RotationParent == rotatedGo)
            {
                // Any nonzero ray then differs from the cached zero, so the next Update rotates
                // again.
                m_lastRay = Vector3.zero;
            }
        }
    }
}
