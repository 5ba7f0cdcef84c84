using System.Collections.Generic;

namespace Engine
{
/// <summary>
/// The stack of layers of a scene. The manager made last is Current until it is disposed.
/// </summary>
public class LayerManager
{
    private static LayerManager s_current = null;

    private List<Layer> m_layers = new List<Layer>();
    private LayerManager m_previous;

    public static LayerManager Current
    {
        get { return s_current; }
    }

    public LayerManager()
    {
        m_previous = s_current;
        s_current = this;
    }

    public void addLayer(Layer layer)
    {
        if (layer == null || m_layers.Contains(layer))
        {
            return;
        }
        m_layers.Add(layer);
        layer.init();
    }

    public void removeLayer(Layer layer)
    {
        if (m_layers.Remove(layer))
        {
            layer.deinit();
        }
    }

    /// <summary>
    /// Removes the layers from the top down.
    /// </summary>
    public void removeAll()
    {
        while (m_layers.Count > 0)
        {
            removeLayer(m_layers[m_layers.Count - 1]);
        }
    }

    /// <summary>
    /// A layer may remove itself or add others while it updates: the layers held when the update
    /// began run once each, unless removed before their turn.
    /// </summary>
    public void update(float time)
    {
        foreach (Layer layer in m_layers.ToArray())
        {
            if (m_layers.Contains(layer))
            {
                layer.update(time);
            }
        }
    }

    public void dispose()
    {
        removeAll();
        if (s_current == this)
        {
            s_current = m_previous;
        }
        m_previous = null;
    }
}
}
