using UnityEngine;

namespace combat
{
	// One beam of a laser ability, from its firing point to where it ends this frame.
	public class Laser
	{
		public GameObject Template;
		public Vector3 Start;
		public Vector3 End;
		public float Scale;
		public float Timeout;
		public int LUTIndex;

		public void Update(Vector3 start, Vector3 end)
		{
			Start = start;
			End = end;
		}
	}
}
