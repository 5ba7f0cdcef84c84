/*
 * Base class for intro sequences: Play stores a completion callback, and Finished invokes it at
 * most once, then clears it so later calls do nothing.
 */
using System;
using UnityEngine;

namespace loading
{
	public class Intro : MonoBehaviour
	{
		protected Action m_finishedCallback;

		public virtual void Play(Action finishedCallback)
		{
			m_finishedCallback = finishedCallback;
		}

		protected void Finished()
		{
			if (m_finishedCallback != null)
			{
				m_finishedCallback();
				m_finishedCallback = null;
			}
		}

		private void OnDestroyed()
		{
			m_finishedCallback = null;
		}
	}
}
