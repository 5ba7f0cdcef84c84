using System.Collections.Generic;
using UnityEngine;
using utils;

namespace UI.Bubbles
{
	/// <summary>
	/// The tutorial's objective list (the "TutorialObjectives" window): one line per objective,
	/// by localizer symbol. A completed objective is ticked, and taken off the list when it was
	/// added to close.
	/// </summary>
	public class Objectives
	{
		private const string PANEL = "TutorialObjectives";
		private static readonly Color DONE_COLOR = new Color(0.4f, 1f, 0.4f);

		private class Objective
		{
			public string Locale;
			public GameObject Line;
			public bool CloseOnDispose;
		}

		private static Objectives s_instance = null;

		// Null until Init, and again once the scene that held the list is gone.
		public static Objectives Instance
		{
			get
			{
				if (s_instance != null && s_instance.m_panel == null)
				{
					s_instance = null;
				}
				return s_instance;
			}
		}

		public static void Init()
		{
			s_instance = new Objectives();
		}

		private GameObject m_panel;
		private List<Objective> m_objectives = new List<Objective>();

		Objectives()
		{
			m_panel = UnityUtils.getTransform( NGUIUtils.Windows, PANEL ).gameObject;
			m_panel.SetActive(false);
		}

		/// <summary>
		/// Adds a line for the objective, offset pixels down the list.
		/// </summary>
		public void addObjective(string locale, float offset, bool closeOnDispose)
		{
			Objective objective = new Objective();
			objective.Locale = locale;
			objective.CloseOnDispose = closeOnDispose;
			objective.Line = new GameObject( "Objective " + locale );
			objective.Line.transform.SetParent( m_panel.transform, false );
			objective.Line.transform.localPosition = new Vector3( 0, -offset, 0 );
			UILabel label = objective.Line.AddComponent<UILabel>();
			label.text = Localizer.lookup( locale, null );
			m_objectives.Add( objective );
			m_panel.SetActive(true);
		}

		public void completeObjective(string locale)
		{
			Objective objective = m_objectives.Find( o => o.Locale == locale );
			if (objective == null)
			{
				return;
			}
			if (objective.CloseOnDispose)
			{
				m_objectives.Remove( objective );
				Object.Destroy( objective.Line );
			}
			else
			{
				objective.Line.GetComponent<UILabel>().color = DONE_COLOR;
			}
			if (m_objectives.Count == 0)
			{
				m_panel.SetActive(false);
			}
		}
	}
}
