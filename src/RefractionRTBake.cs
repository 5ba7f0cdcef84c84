/*
 * Bakes one frame from the attached camera into Texture once the world has loaded, then frees the
 * render target and disables itself. Resolution follows InitQualitySettings.UseHighMemoryTextures.
 */
using UI;
using UnityEngine;

public class RefractionRTBake : MonoBehaviour
{
    public Texture2D Texture;
    public int HighResolution = 2048;
    public int LowResolution = 512;

    private int m_size = 512;
    private RenderTexture m_rt;
    
    void Start()
    {
        m_size = InitQualitySettings.UseHighMemoryTextures ? HighResolution : LowResolution;
        Texture.Resize( m_size, m_size );
        m_rt = new RenderTexture( m_size, m_size, 16 );
        m_rt.useMipMap = false;
        m_rt.wrapMode = TextureWrapMode.Clamp;
        m_rt.filterMode = FilterMode.Point;
        UIDispatcher.Instance.OnWorldLoaded += Render;
    }
    
    private void Render()
    {
        RenderTexture tmp = RenderTexture.active;
        // ReadPixels copies from the active render texture, so the target is made active here and
        // the previous one restored afterwards.
        RenderTexture.active = m_rt;
        camera.targetTexture = m_rt;
        camera.Render();
        Texture.ReadPixels( new Rect( 0, 0, m_size, m_size ), 0, 0 );
        // false skips recalculating mip levels.
        Texture.Apply( false );
        camera.targetTexture = null;
        RenderTexture.active = tmp;

        // Clean up
        m_rt.Release();
        m_rt = null;
        gameObject.SetActive( false );
    }

    void OnDestroy()
    {
        Texture = null;
        UIDispatcher.Instance.OnWorldLoaded -= Render;
    }

}
