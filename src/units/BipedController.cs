/*
 * Turns a biped's lower and upper transforms toward commanded points, keeps them lined up, and
 * reports walk-backwards and turning animation changes to StateDispatcher. Commands reach every
 * instance through the static OnBipedState, OnBipedMove and OnBipedLook delegates, and each
 * instance keeps only those carrying its own id. Move and look destinations use Vector3.one as
 * "none" and are reset after one update consumes them, so each command turns the parts for a
 * single update. dispose must be called to unsubscribe from the static delegates.
 */
using utils;
using System.Collections.Generic;
using UnityEngine;
using units.states;

namespace units
{
	public class BipedController
	{
		/// <summary>
		/// Clearing Active is delayed by this many seconds; setting Active again within that window
		/// cancels the clear.
		/// </summary>
		public const float ACTIVE_PERSISTENCE_TIMEOUT = 0.2f; // seconds

		public delegate void OnEvent(int id);
		public delegate void OnState(int id, EState state, bool set);
		public delegate void OnMove(int id, Vector3 pos);

		public enum EState
		{
			Move,
			Active
		}

		public const int LOWER = 0;
		public const int UPPER = 1;

		public static OnState OnBipedState;
		public static OnMove OnBipedMove;
		public static OnMove OnBipedLook;

		private Transform[] m_transforms;

		/// <summary>
		/// Indexed by LOWER and UPPER; setState always writes the same value to both.
		/// </summary>
		private Dictionary<EState, bool>[] m_states;

		private int m_id;
		private float m_rotateSpeed;
		private float m_toInactiveTimeout;

		private bool m_movingBackwards;
		private bool m_rotating;

		private Vector3 m_moveDestination = Vector3.one;
		private Vector3 m_lookDestination = Vector3.one;

		public BipedController(int id, float rotateSpeed, Transform lower, Transform upper)
		{
			m_id = id;
			m_rotateSpeed = rotateSpeed;
			m_toInactiveTimeout = 0.0f;

			m_transforms = new []{lower, upper};

			m_states = new[]
			{
				new Dictionary<EState, bool>()
				{
					{EState.Move, false},
					{EState.Active, false}
				},
				new Dictionary<EState, bool>()
				{
					{EState.Move, false},
					{EState.Active, false}
				}
			};

			OnBipedState	+= onBipedState;
			OnBipedMove		+= onBipedMove;
			OnBipedLook		+= onBipedLook;
		}

		public void die()
		{
			// On death the upper part snaps to the lower part's facing.
			m_transforms[UPPER].rotation = m_transforms[LOWER].rotation;
		}

		public void dispose()
		{
			OnBipedState	-= onBipedState;
			OnBipedMove		-= onBipedMove;
			OnBipedLook		-= onBipedLook;
		}

		public void update(float time)
		{
			var movingBackwards = false;
			var rotating = false;

			if (m_toInactiveTimeout > 0.0f)
			{
				m_toInactiveTimeout -= time;
				if (m_toInactiveTimeout <= 0.0f)
				{
					setState(EState.Active, false);
				}
			}

			var activeMoving = false;

			// While Active is set, this controller does not rotate the upper part at all.
			if (!m_states[UPPER][EState.Active])
			{
				if (m_lookDestination != Vector3.one)
				{
					var dir = m_lookDestination;
					dir -= m_transforms[UPPER].position;

					// Only the horizontal direction is used; a look point straight above or below
					// normalizes to zero and causes no turn.
					if (dir.sqrMagnitude > 0.0f)
					{
						dir.y = 0.0f;
						dir.Normalize();

						if (dir.sqrMagnitude != 0.0f)
						{
							var rot = Quaternion.LookRotation(dir);
							m_transforms[UPPER].rotation = Quaternion.RotateTowards(m_transforms[UPPER].rotation, rot, m_rotateSpeed * time);
						}
					}

					m_lookDestination = Vector3.one;
				}
				else
				{
					// With no look target the upper part follows the lower part, and the lower
					// part then steers without the backwards rule below.
					activeMoving = true;

					rotateTo(m_transforms[UPPER], m_transforms[LOWER], time);
				}
			}

			if (m_states[LOWER][EState.Move])
			{
				if (m_moveDestination != Vector3.one)
				{
					var dir = m_moveDestination;
					dir -= m_transforms[LOWER].position;

					if (dir.sqrMagnitude > 0.0f)
					{
						// Example: with the upper part facing +z and a destination behind it at
						// -z, the dot is -1, so the lower part keeps facing +z and walks backwards
						// instead of turning around.
						if (!activeMoving)
						{
							//do not allow lower biped to rotate 180 degrees when moving otherwise than by shooting 
							//  (problematic case: rotating 180 degrees from shooting in the opposite direction)
							dir.Normalize();
							
							var dot = Vector3.Dot(dir, m_transforms[UPPER].forward);
							if (dot < 0.0f)
							{
								movingBackwards = true;
								dir *= -1.0f;
							}	
						}
						
						var rot = Quaternion.LookRotation(dir);
						m_transforms[LOWER].rotation = Quaternion.RotateTowards(m_transforms[LOWER].rotation, rot, m_rotateSpeed * time);
					}

					m_moveDestination = Vector3.one;		
				}
			}
			else if (!activeMoving)
			{
				// When not moving, the lower part swings to match the upper part's facing and
				// flags the turn for the Move animation.
				if (rotateTo(m_transforms[LOWER], m_transforms[UPPER], time))
				{
					rotating = true;
				}
			}

			// A change in backwards movement takes priority and resets m_rotating, so the turning
			// animation is re-evaluated on a later update.
			if (movingBackwards != m_movingBackwards)
			{
				m_movingBackwards = movingBackwards;
				m_rotating = false;

				StateDispatcher.setAnimation(m_id, MechAnimController.EMode.MoveBackwards, m_movingBackwards, !m_movingBackwards);
			}
			else if (m_rotating != rotating)
			{
				m_rotating = rotating;
				// When turning stops while the biped is moving, the Move animation is left on.
				if (m_rotating || !m_states[LOWER][EState.Move])
				{
					StateDispatcher.setAnimation(m_id, MechAnimController.EMode.Move, m_rotating, false);
				}
			}
		}

		private bool rotateTo(Transform from, Transform to, float time)
		{
			var dirFrom = from.forward;
			var dirTo = to.forward;
			dirFrom.y = 0;
			dirTo.y = 0;
			dirFrom.Normalize();
			dirTo.Normalize();

			var dot = Vector3.Dot(dirFrom, dirTo);
			// A dot below 0.99 means the horizontal facings differ by more than about 8 degrees;
			// within that the parts count as aligned and no turn is reported.
			if (dot < 0.99f)
			{
				var rot = Quaternion.LookRotation(dirTo);
				from.rotation = Quaternion.RotateTowards(from.rotation, rot, m_rotateSpeed * time);
				return true;
			}
			
			return false;
		}

		private void onBipedState(int id, EState state, bool set)
		{
			if (id == m_id)
			{
				// Clearing Active only starts the countdown; update clears it once
				// ACTIVE_PERSISTENCE_TIMEOUT runs out.
				if (!set && state == EState.Active)
				{
					m_toInactiveTimeout = ACTIVE_PERSISTENCE_TIMEOUT;
				}
				else
				{
					if (state == EState.Active)
					{
						m_toInactiveTimeout = 0.0f;	
					}
					
					setState(state, set);
				}
			}
		}

		private void setState(EState state, bool set)
		{
			m_states[LOWER][state] = set;
			m_states[UPPER][state] = set;
		}

		private void onBipedMove(int id, Vector3 pos)
		{
			if (id == m_id)
			{
				m_moveDestination = pos;
			}
		}

		private void onBipedLook(int id, Vector3 pos)
		{
			if (id == m_id)
			{
				m_lookDestination = pos;
			}
		}
	}
}
