/*
 * Carries a requested scene load across a fade. The static LoadScene overloads store the target
 * type, optional data and whether a replay is involved, then start a fade-out tagged "LoadScene".
 * When an instance starts, it fades in and builds the FTUE progress bar. Update waits until the
 * bar's animation ends and an OnGUI pass has run, then creates the loader matching the stored type
 * exactly once. OnDestroy clears the static type and data so the next load starts clean.
 */
using UnityEngine;
using UI;
using utils;
using loadscene;
using loading;
using settings;

public class LoadSceneInstance : MonoBehaviour
{
	public enum ESceneType
	{
		None,
		Combat,
		Replay,
		World,
		ReloadWorld,
		Scout,
		Visit,
		TutorialCombat,
		LevelCombat,
	};

	static object Data;
	static ESceneType Scene = ESceneType.None;
	static bool FromReplay;

	public static void LoadScene(ESceneType type)
	{
		LoadScene(type, 0.4f);
	}

	/// <summary>
	/// Only this overload sets Data; the others leave whatever was stored before, until OnDestroy
	/// clears it.
	/// </summary>
	public static void LoadScene(ESceneType type, object data)
	{
		Data = data;
		LoadScene(type, 0.4f);
	}

	public static void LoadScene(ESceneType type, float fadeouttime)
	{
		Scene = type;
		// True when loading a replay, or when the current combat is itself running in replay mode.
		FromReplay = type == ESceneType.Replay || combat.CombatState.Mode == combat.CombatState.EMode.Replay;

		rendering.FullScreenFade.FadeOut("LoadScene", fadeouttime, true);
	}

	FTUEProgress m_ftueProgress = null;
	bool m_doneRender;
	bool m_loadCalled;

	void Start()
	{
		useGUILayout = false;		//called once, small optimization

		rendering.FullScreenFade.FadeIn(0.4f, true, false);
		m_ftueProgress = new FTUEProgress(FromReplay);
		GameObject hint = GameObject.Find("Label Hint");
		hint.SetActive(false);
	}

	void OnDestroy()
	{
		Scene = ESceneType.None;
		Data = null;
	}

	void Update()
	{
		// While the progress bar is still animating, loading is held off.
		if (m_ftueProgress.update())
			return;

		if (m_doneRender && !m_loadCalled)
		{
			//only start loading after the fade has completed, this stops ugly frame rates
			m_loadCalled = true;

			// The combat-style cases set CombatState.Mode before constructing the loader. None
			// only logs a crash, so nothing is loaded.
			switch (Scene)
			{
				case ESceneType.Combat:
					combat.CombatState.Mode = combat.CombatState.EMode.Live;
					new CombatWorldLoader(true);
					break;
				case ESceneType.Scout:
					combat.CombatState.Mode = combat.CombatState.EMode.Scout;
					new CombatWorldLoader(true);
					break;
				case ESceneType.Visit:
					combat.CombatState.Mode = combat.CombatState.EMode.Visit;
					new CombatWorldLoader(true);
					break;
				case ESceneType.TutorialCombat:
					Tutorial.setupCombat(Data as Tutorial.InitialTarget);
					combat.CombatState.Mode = combat.CombatState.EMode.Live;
					new CombatWorldLoader(true);
					break;
				case ESceneType.LevelCombat:
					combat.CombatState.Mode = combat.CombatState.EMode.Live;
					new LevelWorldLoader(string.Empty);
					break;
				case ESceneType.Replay:
					new ReplayWorldLoader(Data);
					break;
				case ESceneType.World:
					new WorldLoader();
					break;
				case ESceneType.ReloadWorld:
					new WorldLoader(true); //Reload
					break;
				case ESceneType.None:
					Logger.Crash("Load scene not set");
					break;
			}
		}
	}

	void OnGUI()
	{
		// The first OnGUI call sets this flag, so Update knows at least one GUI pass has happened
		// since Start.
		m_doneRender = true;
	}
}
