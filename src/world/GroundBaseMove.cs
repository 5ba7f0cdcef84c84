/*
 * Projects screen positions onto the ground plane y = 0 and pans the world camera by how far that
 * ground point moved; subclasses pass each new screen position to move and read the step from
 * CurrentDelta.
 */
using UnityEngine;

namespace world
{
  public class GroundBaseMove : Engine.Layer
  {
    private Plane m_groundPlane;
    private Vector3 m_currentGroundPos;
    private Vector3 m_currentDelta;

    public GroundBaseMove(Vector3 anchor, Vector3 pos)
    {
      m_groundPlane = new Plane(Vector3.up, Vector3.zero);
      groundPos(pos);
    }

    protected void move(Vector3 pos)
    {
      Vector3 currentPos = m_currentGroundPos;
      groundPos(pos);

      m_currentDelta = m_currentGroundPos;
      m_currentDelta -= currentPos;
      WorldCamera.instance.updatePos(m_currentDelta);

      // Projected again after updatePos, so the next delta is measured from a point taken with the
      // camera as it now stands.
      groundPos(pos);
    }

    protected Vector3 CurrentDelta
    {
      get { return m_currentDelta; }
    }

    private void groundPos(Vector3 pos)
    {
      Ray ray = Camera.main.ScreenPointToRay(pos);
      float hitDist = 0.0f;
      if (m_groundPlane.Raycast(ray, out hitDist))
      {
        m_currentGroundPos = ray.GetPoint(hitDist);
      }
      else
      {
        // A ray that misses the plane counts as the origin.
        m_currentGroundPos = Vector3.zero;
      }
    }
  }
}
