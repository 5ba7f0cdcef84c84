using UnityEngine;
using System.Collections.Generic;

namespace UI {
  /// <summary>
  /// Blurred snapshot of the scene drawn as a UITexture behind a pop-up. Capture takes two Update
  /// calls: the first points copied cameras at m_rt, the second blurs, freezes the result into a
  /// Texture2D and destroys the cameras.
  /// </summary>
  public class BlurredBackBufferDeferred : MonoBehaviour {
    public float Saturation = 1f;
    public Color ColorTint = Color.white;

    public Transform Parent;
    public GameObject Target;
    public float FadeTime;
    public float Position = -30.0f;
    public int Depth = 30;
    public bool UseShared = true;
    public static Texture2D SharedTexture;
    /// <summary>
    /// Evaluated once when the type is first used.
    /// </summary>
    public static int EXCLUDE_FROM_BLUR = LayerMask.NameToLayer("excludeFromBlur");

    private List<Camera> m_cameras;
    private List<GameObject> m_disabledList;
    private static int m_numActiveBuffers = 0;
    private static bool m_useActiveBuffer = false;
    private bool m_copyShared;

    private bool m_rendered;
    private bool m_initialized;
    private bool m_hudVisible;
    private bool m_objectivesVisible;
    private Matrix4x4 m_scalingMatrix;  //Used to scale per-camera views without extra geometry
    private RenderTexture m_rt;         //Texture to store the unblurred capture
    private Texture2D m_textureBuffer;  //Unity container on which to perform surface-stencil copy to eliminate extra geometry
    private RenderTexture m_tempRT;     //temporary texture used to scratch horizontal scaling (in a blur operation)
    private UITexture m_uiTexture;
    private TweenAlpha m_tween;
    private EventDelegate m_tweenDelegate;

    public static GameObject Create(GameObject objToHide = null) {
      return BlurredBackBufferDeferred.Create(objToHide, 0.25f, 0.5f, new Color(0.66f,0.66f,0.66f), 30);
    }

    public static GameObject Create(GameObject objToHide, int depth) {
      return BlurredBackBufferDeferred.Create(objToHide, 0.25f, 0.5f, new Color(0.66f,0.66f,0.66f), depth);
    }

    public static GameObject Create(GameObject objToHide, params Camera[] cameras) {
      return Create(objToHide, 0.25f, 0.5f, new Color(0.66f,0.66f,0.66f), 30, cameras);
    }

    /// <summary>
    /// Every overload funnels here; each call raises m_numActiveBuffers, which OnDestroy lowers
    /// again.
    /// </summary>
    public static GameObject Create(GameObject objToHide, float fadeTime, float saturation, Color colorTint, int depth, params Camera[] cameras) {

      // The shared texture is sized exactly like each instance's m_rt (screen / 8, nearest power
      // of two), so later copies into it match. For example, 1920x1080 gives 240x135, then
      // 256x128.
      if (SharedTexture == null) {
        if (UIRoot.list.Count == 0) {
          Logger.Crash("BlurredBackBufferDeferred Create uiroot zero");
        }
        UIRoot root = UIRoot.list[0];
        int backBufferWidth = Screen.width / 8;
        int backBufferHeight = Screen.height / 8;

        int width = Mathf.ClosestPowerOfTwo(backBufferWidth);
        int height = Mathf.ClosestPowerOfTwo(backBufferHeight);

        SharedTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
      }


      m_numActiveBuffers++;

      // Once a second buffer is open, it reuses the first one's blurred image instead of capturing
      // a scene that already has a blurred window over it.
      m_useActiveBuffer = m_numActiveBuffers > 1;

      GameObject obj = new GameObject("BlurredBackBufferDeferred");
      BlurredBackBufferDeferred bbuffer = obj.AddComponent<BlurredBackBufferDeferred>();
      bbuffer.m_copyShared = m_useActiveBuffer;
      bbuffer.Target = objToHide;
      bbuffer.FadeTime = fadeTime;
      bbuffer.Saturation = saturation;
      bbuffer.ColorTint = colorTint;
      bbuffer.Depth = depth;

      if (cameras != null) {
        foreach (Camera c in cameras) {
          bbuffer.AddCamera(c);
        }
      }


      return obj;
    }

    public static void Dispose(GameObject buffer) {
      if (buffer == null) {
        Logger.Crash("null buffer in BlurredBackBufferDeferred::Dispose");
        return;
      }

      // Reactivated so the component can be fetched and its cleanup can run.
      if (!buffer.activeSelf) {
        buffer.SetActive(true);
      }
      BlurredBackBufferDeferred bbuffer = buffer.GetComponent<BlurredBackBufferDeferred>();

      bbuffer.dispose();
    }

    void Start() {
      if (m_cameras == null) {
        m_cameras = new List<Camera>();
      }
      if (m_disabledList == null) {
        m_disabledList = new List<GameObject>();
      }

      UIRoot root = UIRoot.list[0];
      int backBufferWidth = Screen.width / 8;
      int backBufferHeight = Screen.height / 8;

      // Screen width in NGUI units; the two extra pixels set on the texture below cover a seam at
      // the edge.
      int uiWidth = (int)(Screen.width * root.pixelSizeAdjustment);

      updateParent();

      int width = Mathf.ClosestPowerOfTwo(backBufferWidth);
      int height = Mathf.ClosestPowerOfTwo(backBufferHeight);

      m_scalingMatrix = Matrix4x4.Scale(new Vector3(1,1,1));
      m_rt = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
      m_textureBuffer = new Texture2D(width, height, TextureFormat.ARGB32, false);
      m_textureBuffer.anisoLevel = 0;
      m_textureBuffer.filterMode = FilterMode.Bilinear;
      m_textureBuffer.wrapMode = TextureWrapMode.Clamp;

      //create a ui texture to display the backbuffer on screen.
      m_uiTexture = gameObject.AddComponent<UITexture>();
      m_uiTexture.type = UIBasicSprite.Type.Advanced;
      m_uiTexture.mainTexture = m_textureBuffer;
      m_uiTexture.width = uiWidth + 2;
      m_uiTexture.height = root.manualHeight;
      m_uiTexture.depth = Depth;
      m_uiTexture.alpha = 0f; //set this to zero initially so we don't see the small pixel version between frames
      m_uiTexture.enabled = false;

      //Create the camera fade tween
      m_tween = gameObject.AddComponent<TweenAlpha>();
      m_tween.delay = 0f;
      m_tween.duration = 0.25f;
      m_tween.from = 0.0f;
      m_tween.to = 1.0f;
      m_tween.tweenGroup = 10101;
      m_tweenDelegate = new EventDelegate(OnFadeIn);
      m_tween.AddOnFinished(m_tweenDelegate);

      // Grid input stays off until dispose turns it back on.
      BuildGrid.DISABLED = true;

      m_hudVisible = utils.NGUIUtils.HUD.activeSelf;
      m_rendered = false;
      m_initialized = false;
    }

    public void updateParent() {
      // Negating the parent's Y keeps the texture centred on screen whatever offset the parent
      // has.
      float localPosY = Parent != null ? -Parent.localPosition.y : 0f;

      gameObject.transform.SetParent( Parent ?? utils.NGUIUtils.Windows.gameObject.transform, false );
      gameObject.transform.localPosition = new Vector3( 0.0f, localPosY, Position);
      if (m_uiTexture != null) m_uiTexture.depth = Depth;
    }

    /// <summary>
    /// A mask of zero renders nothing, so such cameras are skipped. The copy renders 50 depth units
    /// earlier, straight into m_rt.
    /// </summary>
    public void AddCamera(Camera camera) {
      // When called before Start, m_rt is still null. Update assigns the target again before any
      // capture.
      if (camera == null || camera.cullingMask == 0) return;

      GameObject obj = new GameObject();
      obj.name = "BlurredBackground" + camera.name;
      HideObjectsPerCamera hidePerCamera = obj.AddComponent<HideObjectsPerCamera>();
      Camera cam = obj.AddComponent<Camera>();
      cam.CopyFrom(camera);
      cam.depth -= 50;
      cam.targetTexture = m_rt;

      if (m_cameras == null) {
        m_cameras = new List<Camera>();
      }
      m_cameras.Add(cam);
    }

    public void AddCamera(List<Camera> cameraList) {
      if (cameraList == null) return;
      foreach (Camera cam in cameraList) {
        AddCamera(cam);
      }
    }

    public void ExcludeFromBlur(GameObject excludedObject) {
      if (excludedObject == null || m_cameras == null) { return; }

      foreach (Camera cam in m_cameras) {
        // Only cameras whose culling mask includes the object's layer would draw it, so only those
        // get told to hide it.
        if (utils.Bits.isSet(cam.cullingMask, excludedObject.layer)) {
          cam.GetComponent<HideObjectsPerCamera>().Add(excludedObject);
        }
      }
    }

    public void AddToDisabledList(GameObject disabledObject) {
      if (disabledObject == null) { return; }
      if (m_disabledList == null) {
        m_disabledList = new List<GameObject>();
      }
      if ( ! m_disabledList.Contains(disabledObject)) {
        m_disabledList.Add(disabledObject);
      }
    }

    public void AddToDisabledList(List<GameObject> disabledList) {
      if (disabledList == null) { return; }
      foreach (GameObject obj in disabledList) {
        AddToDisabledList(obj);
      }
    }

    /// <summary>
    /// If several entries share the name, the last match is the one removed and returned.
    /// </summary>
    public GameObject RemoveGameObjectFromDisabled(string name) {
      if (m_disabledList == null) { return null; }
      GameObject foundObject = null;
      foreach (GameObject go in m_disabledList) {
        if (go.name == name) {
          foundObject = go;
        }
      }
      if (foundObject != null) {
        m_disabledList.Remove(foundObject);
      }
      return foundObject;
    }

    /// <summary>
    /// Runs once after the fade-in. The handler unhooks itself, then hides the target, HUD and
    /// objectives and pauses rendering so only the frozen image stays on screen.
    /// </summary>
    private void OnFadeIn() {
      m_tween.RemoveOnFinished(m_tweenDelegate);
      enabledRendering(false);
    }

    private void OnFadeOut() {

    }

    private void enabledRendering(bool enabled) {
      if (m_hudVisible && utils.NGUIUtils.HUD != null) {
        utils.NGUIUtils.HUD.SetActive(enabled);    //our manual way of reactivating the hud regardless of how the root is disabled
      }

      Transform objectives = utils.UnityUtils.getTransform(utils.NGUIUtils.Windows, "TutorialObjectives");

      if (objectives != null) {
        if (enabled) {
          // The objectives are restored only if they were active when they were hidden.
          if (m_objectivesVisible) {
            objectives.gameObject.SetActive(enabled);    //our manual way of reactivating the hud regardless of how the root is disabled
          }
        } else {
          // Remember whether the objectives were showing so that re-enabling doesn't reveal them
          // when they were hidden before.
          m_objectivesVisible = objectives.gameObject.activeSelf;
          objectives.gameObject.SetActive(false);
        }
      }

      if (Target != null && Target.activeSelf != enabled) {
        Target.SetActive(enabled);
      }

      //pause things instead of disabling the camera! (this keeps our bbtexture from freezing I think...it was crashing)
      utils.UnityUtils.pauseRendering(!enabled);
    }

    private void CopyTexture(ref Texture2D source, ref Texture2D target) {
      // Logs but doesn't return; the copy still runs when the sizes differ.
      if ((source.width != target.width) || (source.height != target.height)) {
        Logger.Bomb("Source texture dimensions do not match target texture dimensions");
      }

      Color32[] pixels = source.GetPixels32(0);
      target.SetPixels32(pixels);
      target.Apply();
    }

    private void RenderBlur() {
      // Shared path: copy the first buffer's blur and keep alpha at 1 instead of fading, because a
      // blurred image is already on screen.
      if (UseShared && m_copyShared) {
        CopyTexture(ref SharedTexture, ref m_textureBuffer);
        m_tween.from = 1;
        m_tween.to = 1;
        return;
      }


      //scaling horizontal
      Material mat = utils.MaterialCache.getMaterial("Material/BlurHorizontal");

      mat.SetFloat("_width", m_textureBuffer.width);
      mat.SetFloat("_SaturateValue", Saturation);
      mat.SetColor("_Color", ColorTint);
      mat.SetFloat("_ContrastValue", 1.0f);

      //scaling vertical
      Material mat2 = utils.MaterialCache.getMaterial("Material/BlurVertical");

      mat2.SetFloat("_height", m_textureBuffer.height);

      // Two passes: horizontal into a temporary texture, then vertical back into m_rt.
      m_tempRT = RenderTexture.GetTemporary(m_textureBuffer.width, m_textureBuffer.height);
      m_tempRT.antiAliasing = 1;
      m_tempRT.filterMode = FilterMode.Point;

      // Clear the pooled temporary texture, since it may hold old contents.
      RenderTexture.active = m_tempRT;
      GL.Clear(true, true, Color.black);
      RenderTexture.active = null;

      Graphics.Blit(m_rt, m_tempRT, mat);
      m_rt.DiscardContents();

      Graphics.Blit(m_tempRT, m_rt, mat2);
      m_tempRT.DiscardContents();
      RenderTexture.ReleaseTemporary(m_tempRT);

      RenderTexture.active = m_rt;
      // ReadPixels reads from RenderTexture.active, so m_rt must be active here.
      m_textureBuffer.ReadPixels(new Rect(0, 0, m_rt.width, m_rt.height), 0, 0);
      m_textureBuffer.Apply();

      if (UseShared) {
        // The first buffer stores its result for later overlapping buffers.
        SharedTexture.ReadPixels(new Rect(0, 0, m_rt.width, m_rt.height), 0, 0);
        SharedTexture.Apply();
      }

      RenderTexture.active = null;
      m_rt.DiscardContents();
      // The GPU texture is freed after readback; only m_textureBuffer is displayed from here on.
      m_rt.Release();
    }

    void Update() {
      /* there is GPU desynch issue (late rendering of textures, probably just random from multicore rendering and syncs at end of
       * frame being taxed or something similar), so we need to wait on some frames to render.
       * in the future, we may be able to more intelligently sort out whether the parent has rendered or not.
       * something like, if the parent is set in a certain location, or is even enabled, then we're OK.
       * but for now, since we don't know its position when it's created (and we can't initialize it or anything
       * thanks to its sevral-frame lifecycle), it's best to wait.
       * we'll just wait a super minimal amount of time so long as it's enough to allow for the objects above
       * to render.
       * */

      if (!m_rendered) {
        //wait a few frames for the gpu/cpu desynch (black texture issue)
        m_rendered = true;
        // The first frame aims the copied cameras at m_rt so the scene renders into it.
        foreach (Camera cam in m_cameras) {
          cam.projectionMatrix *= m_scalingMatrix;  //no extra RT necessary now! :)
          cam.targetTexture = m_rt;
        }
      } else if (!m_initialized) {
        //Wait a frame for the blur camera to do its thing
        m_initialized = true;

        // Objects are disabled only after capture, so they still appear in the blurred image.
        foreach (GameObject g in m_disabledList) {
          if (g != null) {
            g.SetActive(false);
          }
        }

        foreach (Camera cam in m_cameras) {
          // Detaching the target texture ends the capture before the blur reads it.
          cam.targetTexture = null;
        }

        RenderBlur();

        destroyCameras();

        //turn on the fgui texture
        m_uiTexture.enabled = true;
      }
    }

    private void destroyCameras() {
      if (m_cameras != null) {
        foreach (Camera cam in m_cameras) {
          UnityEngine.Object.Destroy(cam.gameObject);
        }
        m_cameras.Clear();
      }
    }

    private void ShowTarget() {
      if (Target != null && !Target.activeSelf) {
        Target.SetActive(true);
      }
      Target = null;

      if (m_hudVisible) {
        if (utils.NGUIUtils.HUD != null) {
          utils.NGUIUtils.HUD.SetActive(true);
        }
        m_hudVisible = false;
      }

      if (m_objectivesVisible) {
        Transform objectives = utils.UnityUtils.getTransform(utils.NGUIUtils.Windows, "TutorialObjectives");
        if (objectives != null) {
          objectives.gameObject.SetActive(true);
        }
      }
    }

    public void dispose() {
      if (m_rt != null) {
        // Reactivate everything this buffer hid. This block runs only if Start created m_rt.
        if (Target != null) {
          Target.SetActive(true);
        }
        foreach (GameObject g in m_disabledList) {
          if (g != null) {
            g.SetActive(true);
          }
        }

        enabledRendering(true);
        if (m_numActiveBuffers <= 1) {
          BuildGrid.DISABLED = false;
        }

      }
      if (m_textureBuffer != null) {
        UnityEngine.Object.Destroy(m_textureBuffer);
        m_textureBuffer = null;
      }
      destroyCameras();
      UnityEngine.Object.Destroy(gameObject);
    }

    public void OnDestroy() {
      // Reaching zero drops the shared texture so the next Create allocates a new one at the
      // current screen size.
      m_numActiveBuffers--;
      if (m_numActiveBuffers == 0) {
        SharedTexture = null;
      }
      m_textureBuffer = null;
    }
  }
}
