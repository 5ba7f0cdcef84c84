/*
 * Continues panning the world camera after a drag with a step that shrinks each update, then swaps
 * itself for Idle, or for GroundStart if new input starts first.
 */
using UnityEngine;

namespace world
{
  public class GroundDrift : Engine.Layer
  {
    private Vector3 m_direction;

    public GroundDrift(Vector3 dir)
    {
      m_direction = dir;
    }

    public override void init()
    {
      base.init();

      WorldInput.instance.OnStart += onWorldInputStart;
    }

    public override void deinit()
    {
      WorldInput.instance.OnStart -= onWorldInputStart;

      base.deinit();
    }

    public override void update(float time)
    {
      base.update(time);

      // The decay ignores time, so it is per call: a step of length 1 drops to 0.1 or less on the
      // 22nd update.
      m_direction *= 0.9f;
      
      WorldCamera.instance.updatePos(m_direction);

      if (m_direction.magnitude <= 0.1f)
      {
        WorldInstance.LayerManager.removeLayer(this);
        WorldInstance.LayerManager.addLayer(new Idle());
      }
    }

    private void onWorldInputStart(Vector3 pos)
    {
      WorldInstance.LayerManager.removeLayer(this);
      WorldInstance.LayerManager.addLayer(new GroundStart(pos));
    }
  }
}
