/*
 * Each frame moves the camera to InitialPos plus its up vector scaled by Distance and turned about
 * its forward axis by an angle growing Speed degrees per second, then aims it at InitialTargetPos.
 */
using UnityEngine;

public class CameraMoveSin : MonoBehaviour
{
  public float Speed = 10.0f;
  public float Distance = 1.0f;

  public Vector3 InitialPos;
  public Vector3 InitialTargetPos;

  float m_angle = 0.0f;

	void Start () {}
	
	void Update ()
  {
    m_angle += Speed * Time.deltaTime;

    Quaternion rot = Quaternion.AngleAxis(m_angle, transform.forward);

    Matrix4x4 mTranslation = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one);

    Vector3 targetPos = mTranslation.MultiplyVector(transform.up * Distance);

    targetPos += InitialPos;

    transform.position = targetPos;

    transform.LookAt(InitialTargetPos);
	}
}
