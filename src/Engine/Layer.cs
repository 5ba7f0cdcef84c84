namespace Engine
{
/// <summary>
/// One layer of a LayerManager: init runs when it is added, update every frame while it is held,
/// deinit when it is removed.
/// </summary>
public class Layer
{
    public virtual void init()
    {
    }

    public virtual void deinit()
    {
    }

    public virtual void update(float time)
    {
    }
}
}
