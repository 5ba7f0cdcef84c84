// Stand-in for the iTween animation plugin (iTween 3.2.0, NoValidate build): combat/Hints.cs names the type and calls no member of it.
namespace iTween_3_2_0_NoValidate
{
    public class iTween : UnityEngine.MonoBehaviour
    {
    }
}
