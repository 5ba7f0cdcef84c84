/*
 * Counts down a combat from Settings.CombatTimerSeconds, ticked through update by CombatUI. The
 * label is redrawn once per whole second. At 31 seconds or less the label colour starts pulsing,
 * the pulse quickens below 11 seconds, and a screen flash turns on at 6 or less. When fewer than 1
 * second remains, the effects are reset and OnTimerExpired is raised. A combat-complete event
 * records the elapsed time and zeroes the countdown, which stops further updates.
 */
using combat;
using utils;
using settings;
using UnityEngine;
using world;

namespace combat {
  public class CombatTimer {
    private UILabel m_label;
    private TweenColor m_tweenColor;
    private TweenAlpha m_tweenAlpha;
    private float m_timeout;
    private float m_time;
    /// <summary>
    /// The -99 sentinel never matches a truncated countdown, so the first update always draws the
    /// label.
    /// </summary>
    private int m_lastSecond = -99;

    public static bool DEBUG_CHEAT_WIN = false;
    /// <summary>
    /// Forces the next update to hit zero. When the tutorial hides the timer, CombatUI builds no
    /// CombatTimer, so expiry is raised here directly.
    /// </summary>
    public static void cheatWin() {
      DEBUG_CHEAT_WIN = true;
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      Tutorial.InitialTarget initialTarget = Tutorial.getTarget(player.InitialTargets);
      if (initialTarget != null && initialTarget.HideCombatTimer) {
        CombatDispatcher.instance.OnTimerExpired();
      }
    }

    public CombatTimer(GameObject timer, GameObject screenFlash) {
      // Each new timer clears the cheat flag left by an earlier combat.
      DEBUG_CHEAT_WIN = false;
      m_label = timer.GetComponent<UILabel>();
      m_tweenColor = timer.GetComponent<TweenColor>();
      m_tweenAlpha = screenFlash.GetComponent<TweenAlpha>();
      m_timeout = Settings.CombatTimerSeconds;
      CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
    }
    public void dispose() {
      m_label = null;
      m_tweenColor = null;
      m_tweenAlpha = null;
      CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
    }
    public float time() {
      return m_time;
    }

    public void update(float time) {
      // Stops counting once under 1 second, including after onCombatComplete sets the countdown to
      // 0.
      if (m_timeout >= 1) {
        m_timeout -= time;
        if (DEBUG_CHEAT_WIN) {
          m_timeout = 0;
        }
        if ((int)m_timeout != m_lastSecond) {
          m_lastSecond = (int)m_timeout;
          m_label.text = TimeUtils.asString(m_timeout);
          // We're in the Red Zone!
          if (m_timeout <= 31) {
            if (!m_tweenColor.enabled) {
              m_tweenColor.enabled = true;
              m_tweenColor.duration = 0.5f;
            }
            if (m_timeout <= 11) {
              // Example: 5.5 seconds left gives p = 0.5 and a 0.25-second pulse. The flash also
              // turns on, since 5.5 is 6 or less.
              float p = m_timeout / 11.0f;
              m_tweenColor.duration = 0.5f * p;

              if (m_timeout <= 6 && !m_tweenAlpha.gameObject.activeSelf) {
                m_tweenAlpha.gameObject.SetActive(true);
                m_tweenAlpha.enabled = true;
              }
            }
          }
        }
        if (m_timeout < 1) {
          // Final tick has gone.
          m_tweenAlpha.gameObject.SetActive(false);
          m_tweenColor.enabled = false;
          // Puts the label back to the tween's start colour after disabling the pulse.
          m_label.color = m_tweenColor.from;
          CombatDispatcher.instance.OnTimerExpired();
        }
      }
    }
    private void onCombatComplete() {
      // Example: with 180 timer seconds and 42.3 left, m_time becomes 137.7. A negative remainder
      // counts as 0.
      float time = Mathf.Max(0, m_timeout);
      m_time = Settings.CombatTimerSeconds - time;
      m_timeout = 0;
    }
  }
}
