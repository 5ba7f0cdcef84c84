/*
 * Applies LUTIndex to this game object once, at Start; Update does nothing.
 */
using UnityEngine;
using utils;

public class SetLUT : MonoBehaviour
{
	public int LUTIndex = 0;
	
	private void Start()
	{
		gameObject.SetLUT(LUTIndex);
	}
	
	private void Update()
	{
		
	}
}
