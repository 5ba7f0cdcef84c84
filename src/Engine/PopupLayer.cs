using System.Collections.Generic;
using UnityEngine;
using utils;

namespace Engine
{
/// <summary>
/// A modal popup: a message with a header and an icon, the buttons of its type and, if asked for,
/// an input field. The window is made when the layer is added; a button press removes the layer
/// and hands the result to OnResult with the data given.
/// </summary>
public class PopupLayer : Layer
{
    public enum EType
    {
        Ok,
        YesNo,
        DestructiveYesNo,
        Exit
    }

    public enum EResult
    {
        DEFAULT,
        Ok,
        Yes,
        No
    }

    public delegate void Callback(EResult result, object data);
    public delegate void OnInsert(Transform content);

    private const string PREFAB = "UI/Game/Popup";

    public Callback OnResult;
    public OnInsert Insert;
    public string Header;
    public string Icon;
    public int Depth = 10;
    public string InputStartText = string.Empty;

    /// <summary>
    /// Cameras that stay live under the popup, besides its own.
    /// </summary>
    public List<Camera> AdditionalCameras = new List<Camera>();

    private string m_message;
    private EType m_type;
    private object m_data;
    private bool m_input;
    private GameObject m_window;
    private UIInput m_inputField;
    private bool m_closed;

    public PopupLayer(string message, EType type, Callback onResult = null, object data = null, bool input = false)
    {
        m_message = message;
        m_type = type;
        OnResult = onResult;
        m_data = data;
        m_input = input;
    }

    public override void init()
    {
        base.init();

        m_window = utils.NGUIUtils.Create(PREFAB, Depth);
        m_window.setLabel("Label Body", m_message);
        if (Header != null)
        {
            m_window.setLabel("Label Header", Header);
        }
        if (!string.IsNullOrEmpty(Icon))
        {
            m_window.getWidget<UISprite>("Icon").spriteName = Icon;
        }

        if (m_input)
        {
            m_inputField = m_window.getWidget<UIInput>("Input");
            m_inputField.value = InputStartText;
        }

        if (m_type == EType.Ok)
        {
            m_window.setClick("Button OK", delegate { close(EResult.Ok); });
        }
        else
        {
            m_window.setClick("Button Yes", delegate { close(EResult.Yes); });
            m_window.setClick("Button No", delegate { close(EResult.No); });
        }

        if (Insert != null)
        {
            Insert(utils.UnityUtils.getTransform(m_window, "Content"));
        }
    }

    public override void deinit()
    {
        if (m_window != null)
        {
            Object.Destroy(m_window);
            m_window = null;
        }

        // Removed from outside (a scene change, removeAll): the caller still hears of it.
        if (!m_closed)
        {
            m_closed = true;
            if (OnResult != null)
            {
                OnResult(EResult.DEFAULT, m_data);
            }
        }

        base.deinit();
    }

    /// <summary>
    /// The text in the input field, or the start text if the popup has no field up.
    /// </summary>
    public string getCurrentInput()
    {
        return m_inputField != null ? m_inputField.value : InputStartText;
    }

    private void close(EResult result)
    {
        if (m_closed)
        {
            return;
        }
        m_closed = true;

        // The input is read before the window goes.
        if (m_inputField != null)
        {
            InputStartText = m_inputField.value;
        }

        if (LayerManager.Current != null)
        {
            LayerManager.Current.removeLayer(this);
        }
        else
        {
            deinit();
        }

        if (OnResult != null)
        {
            OnResult(result, m_data);
        }
    }
}
}
