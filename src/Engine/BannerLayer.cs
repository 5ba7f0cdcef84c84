using System.Collections.Generic;
using UnityEngine;
using utils;

namespace Engine
{
/// <summary>
/// A short notice across the screen: the message shows for a few seconds, or until tapped, then
/// the layer removes itself and hands Ok to the callback.
/// </summary>
public class BannerLayer : Layer
{
    private const string PREFAB = "UI/Game/Banner";
    private const float SECONDS_SHOWN = 3f;

    /// <summary>
    /// Cameras that stay live under the banner, besides its own.
    /// </summary>
    public List<Camera> AdditionalCameras = new List<Camera>();

    private string m_message;
    private PopupLayer.Callback m_onResult;
    private object m_data;
    private GameObject m_window;
    private float m_timeout;
    private bool m_closed;

    public BannerLayer(string message, PopupLayer.Callback onResult, object data = null)
    {
        m_message = message;
        m_onResult = onResult;
        m_data = data;
    }

    public override void init()
    {
        base.init();
        m_timeout = SECONDS_SHOWN;
        m_window = NGUIUtils.Create(PREFAB, 10);
        m_window.setLabel("Label Body", m_message);
        m_window.setClick(close, true);
    }

    public override void update(float time)
    {
        m_timeout -= time;
        if (m_timeout <= 0)
        {
            close();
        }
    }

    public override void deinit()
    {
        if (m_window != null)
        {
            Object.Destroy(m_window);
            m_window = null;
        }
        base.deinit();
    }

    private void close()
    {
        if (m_closed)
        {
            return;
        }
        m_closed = true;
        if (LayerManager.Current != null)
        {
            LayerManager.Current.removeLayer(this);
        }
        else
        {
            deinit();
        }
        if (m_onResult != null)
        {
            m_onResult(PopupLayer.EResult.Ok, m_data);
        }
    }
}
}
