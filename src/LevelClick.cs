/*
 * Builds the level-select screen: Start finds the HUD object and binds buttons Level1 to Level6 so
 * that each one logs its number and attacks that level through CombatInstance, and binds Exit to
 * load the world scene. NGUIUtils.Awake runs in Awake, before SceneInit in Start.
 */
using System;
using UnityEngine;
using utils;

public class LevelClick : MonoBehaviour {
	
	void Awake()
	{
		NGUIUtils.Awake ();
	}
	// Use this for initialization
	void Start () {
		Debug.Log ("InitLevelButtons");
		NGUIUtils.SceneInit ();
		
		m_hud = GameObject.Find("HUD");
#region level clicks
		{
		for (int i=1, max=6; i<=max; i++)
		{
			// The copy gives each lambda its own level. The for-loop variable i is one shared
			// variable, so capturing it would make every button see 7.
			int level = i;
			NGUIUtils.setClick (m_hud, "Level"+i, () => 
				{
					Click(level);
					CombatInstance.AttackLevel (level);
				});
		}
		
		NGUIUtils.setClick (m_hud, "Exit", () => LoadSceneInstance.LoadScene (LoadSceneInstance.ESceneType.World));
		}
#endregion
		
	}
	
	static System.Func<int, int> GetClosureFunction()
	{
		int val = 10;
		// The lambda captures val itself, not its value at this point, so the first log prints 20
		// and the second, after val becomes 30, prints 40.
		Func<int, int> ret = (int x) => x + val;
		Debug.Log (ret (10));
		val = 30;
		Debug.Log (ret (10));
		return ret;
	}
	
	void InitLevelButtons()
	{
		GameObject o = NGUIUtils.Create("UI/Level/LevelChooseButton", 1);
		UnityUtils.SetLayer(o, NGUIUtils.LAYER_FOREGROUND);
		o.transform.parent = this.transform;
	}
	
	void Click(int i)
	{
		Debug.Log ("Choose level " + i);
	}
  
    static void Before()
    {
			Action[] a = new Action[10];
			for (int i=0;i<a.Length;i++)
			{
	          	// temp is declared inside the loop body, so each delegate captures a separate
	          	// string and the calls log 0 to 9 in order.
	          	string temp = i.ToString();
	          	a[i] = delegate
					{
						Debug.Log (temp);
					};
			}
			
			foreach(Action b in a)
				b();
    }

    GameObject m_hud;
}
