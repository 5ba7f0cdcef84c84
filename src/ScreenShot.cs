/*
 * Renders a share image through this camera into a fixed 1130 by 640 render texture, previewed on
 * a UITexture, then saves the frame as a PNG. Call init, setShareUITex and setSavePath first;
 * RenderShareImg then activates the camera object and results panel, and the next OnPostRender
 * reads the pixels, writes the file, hides both again and runs the callback.
 */
using UnityEngine;
using System.IO;
using UI;

public class ScreenShot : MonoBehaviour {
        
        private const int renderWidth = 1130;
        private const int renderHieght = 640;
	
        private Camera renderCamera;

        private UITexture screenUITex;
        private RenderTexture ScreenRTex;
        private Texture2D ScreenTex2D;

        private UITexture shareUITex;
        private RenderTexture shareRTex;
        private Texture2D shareTex2D;

        private string m_savePath;
        public GameObject resultsPanel;
	        
        private Camera uiCam;

        public delegate void Callback();
        /// <summary>
        /// Static, so one pending callback is shared by all instances; a second RenderShareImg
        /// before the render replaces the first callback.
        /// </summary>
        private static Callback s_renderComplete = null;

        public void init()
        {
            shareRTex = new RenderTexture(renderWidth, renderHieght, 16/*bit depth*/, RenderTextureFormat.ARGB32);
            shareTex2D = new Texture2D(renderWidth, renderHieght, TextureFormat.RGB24, false/*no mipmap*/);
            renderCamera = gameObject.GetComponent<Camera>();
        }
        
        public void setShareUITex(UITexture shareTex)
        {
            shareUITex = shareTex;
        }

        public void setSavePath(string savePath)
        {
            m_savePath = savePath;
        }
 
        private void DrawShareTex()
        {
            renderCamera.targetTexture = shareRTex;
            // Activating the object lets the camera render on a following frame.
            gameObject.SetActive(true);
            resultsPanel.gameObject.SetActive(true);
            shareUITex.mainTexture = shareRTex;
        }

        public void RenderShareImg(Callback renderComplete = null)
        {
            s_renderComplete = renderComplete;
            DrawShareTex();
        }
        
        void OnPostRender()
        {
            RenderTexture tmp = RenderTexture.active;
            
            RenderTexture.active = shareRTex;
            // ReadPixels copies from the active render texture, so shareRTex is made active only
            // for the copy.
            shareTex2D.ReadPixels(new Rect(0, 0, renderWidth, renderHieght),0,0);
            RenderTexture.active = tmp;
			
            // Encode texture into PNG
	byte[] bytes = shareTex2D.EncodeToPNG();
            File.WriteAllBytes(m_savePath, bytes);

            Callback renderComplete = s_renderComplete;
            // Cleared before the call, so each callback runs only once.
            s_renderComplete = null;

            resultsPanel.SetActive(false);
            renderCamera.targetTexture = null;
            // Deactivating stops further renders, so the file is written once per request.
            gameObject.SetActive(false);

            if (renderComplete != null)
            {
                renderComplete();
            }
        }

        void Start() {}
		
		void Update () {}
}
