/*
 * Layer created with a press position that decides whether the input becomes a drag: moving far
 * enough from the press point swaps it for a pan layer, while ending or cancelling first swaps it
 * for the same follow-up states GroundPan uses.
 */
using UnityEngine;

namespace world
{
  public class GroundStart : Engine.Layer
  {
    private Vector3 m_anchor;

    public GroundStart(Vector3 pos)
    {
      m_anchor = pos;
    }

    public override void init()
    {
      base.init();

      WorldInput.instance.OnMove += onWorldInputMove;
      WorldInput.instance.OnEnd += onWorldInputEnd;
      WorldInput.instance.OnCancel += onWorldInputEnd;
    }

    public override void deinit()
    {
      base.deinit();

      WorldInput.instance.OnMove -= onWorldInputMove;
      WorldInput.instance.OnEnd -= onWorldInputEnd;
      WorldInput.instance.OnCancel -= onWorldInputEnd;
    }

    private void onWorldInputMove(Vector3 pos)
    {
      Vector3 delta = pos;
      delta -= m_anchor;
      // Squared length is compared, so the threshold is about 0.224 units: a delta of (0.2, 0.1,
      // 0) gives exactly 0.05 and does not start a pan.
      if (delta.sqrMagnitude > 0.05f)
      {
        Engine.LayerManager.Current.removeLayer(this);
        Engine.LayerManager.Current.addLayer(GroundPanLayer(m_anchor, pos));
      }
    }

    private void onWorldInputEnd(Vector3 pos)
    {
      Engine.LayerManager.Current.removeLayer(this);

      if (combat.CombatState.instance != null)
      {
        if (combat.CombatState.ScoutMode())
        {
          Engine.LayerManager.Current.addLayer(CombatIdle());
        }
      }
      else if (WallPaintingContextMenu.STYLE == 2)
      {
        Engine.LayerManager.Current.addLayer(new WaitForGroundStart());
      }
      else
      {
        Engine.LayerManager.Current.addLayer(new Idle());
      }
    }

    /// <summary>
    /// Virtual so subclasses can substitute their own pan layer; it receives the press point and
    /// the current position.
    /// </summary>
    protected virtual Engine.Layer GroundPanLayer(Vector3 anchor, Vector3 pos)
    {
      return new GroundPan(anchor, pos);
    }

    protected virtual Engine.Layer CombatIdle()
    {
      if (combat.CombatState.ScoutMode())
      {
        return new combat.ScoutIdle();
      }

      return new combat.Idle();
    }
  }
}
