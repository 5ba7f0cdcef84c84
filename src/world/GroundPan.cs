/*
 * Layer active while the ground is being dragged: each move event pans the world camera through
 * move, and ending or cancelling the input replaces this layer with the follow-up state.
 */
using UnityEngine;

namespace world
{
  public class GroundPan : GroundBaseMove
  {
    public GroundPan(Vector3 anchor, Vector3 pos) : base(anchor, pos)
    {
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
      move(pos);
    }

    private void onWorldInputEnd(Vector3 pos)
    {
      Engine.LayerManager.Current.removeLayer(this);

      // Inside combat a follow-up is added only in scout mode, otherwise no layer replaces this
      // one; outside combat, STYLE 2 waits for a fresh ground press and any other style goes Idle.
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
    /// Virtual so a subclass can choose its own combat layer.
    /// </summary>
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
