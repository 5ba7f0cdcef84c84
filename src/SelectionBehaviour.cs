using UnityEngine;

// Turns a selection marker slowly about its up axis so the selected sector stands out.
public class SelectionBehaviour : MonoBehaviour
{
    private const float DEGREES_PER_SECOND = 45f;

    void Update()
    {
        transform.Rotate(Vector3.up, DEGREES_PER_SECOND * Time.deltaTime);
    }
}
