/*
 * Drives the end-of-combat screen. Initialize looks up its labels, progress bar, title and shield
 * texture under fixed child names and resets the bar to zero. Update then animates the bar toward
 * the destroyed fraction through UpdateVisuals, which also rewrites the state label by threshold,
 * and Skip jumps straight to the target. Before Initialize both percents are zero, so Update does
 * nothing and the unset references are never touched.
 */
using UnityEngine;

using UI;

public class CombatEndScreenController : MonoBehaviour {
  public bool IsVictory = false;

  private float m_currentPercent = 0.0f;
  private float m_percentTarget = 0.0f;
  private UISprite m_progressBar = null;
  private UILabel m_baseStateLabel = null;
  private string m_status = null;

  private UILabel m_progressLabel = null;

	// Update is called once per frame
	void Update () {
    // Exact float comparison works here because UpdateVisuals clamps to the target, so once the
    // target is reached the animation stops for good.
    if(m_currentPercent != m_percentTarget) {
      UpdateVisuals();
    }
	}

  private void UpdateVisuals() {
    // Fills at 0.5 per second, so a target of 0.5 takes one second and a full 1.0 takes two.
    m_currentPercent += 0.5f * Time.deltaTime;
    if(m_currentPercent > m_percentTarget) {
      m_currentPercent = m_percentTarget;
    }

    // Thresholds are checked from highest down, so 0.7 shows Destroyed, 0.4 Damaged and 0.2
    // Pristine; the bracketed hex is an NGUI color tag placed before the localized word.
    if(m_currentPercent >= 1.0f) {
      m_baseStateLabel.text = m_status + " [66FF33]" + Localizer.lookup("ui", "combatEnd_Annihilated");
    }
    else if (m_currentPercent >= 0.66f) {
      m_baseStateLabel.text = m_status + " [FFFF00]" + Localizer.lookup("ui", "combatEnd_Destroyed");
    }
    else if (m_currentPercent >= 0.33f) {
      m_baseStateLabel.text = m_status + " [FF6600]" + Localizer.lookup("ui", "combatEnd_Damaged");
    }
    else {
      m_baseStateLabel.text = m_status + " [E60000]" + Localizer.lookup("ui", "combatEnd_Pristine");
    }

    m_progressBar.fillAmount = m_currentPercent;
    // The cast truncates, so 0.666 shows 66%.
    m_progressLabel.text = ((int)(m_currentPercent * 100)) + "%";
  }

  /// <summary>
  /// Needs Initialize to have run first, since UpdateVisuals writes to the bar and labels found
  /// there.
  /// </summary>
  public void Skip() {
    m_currentPercent = m_percentTarget;
    UpdateVisuals();
  }

  public void Initialize(string baseLabel, float percentDestroyed, bool isVictory) {
    m_currentPercent = 0.0f;
    m_percentTarget = percentDestroyed;

    Transform backgroundPanel = transform.FindChild("BackgroundPanel");
    Transform baseInfo = backgroundPanel.FindChild("BaseInfo");
    m_status = Localizer.lookup("ui", "combatEnd_Status");
    m_baseStateLabel = baseInfo.FindChild("BaseStateLabel").GetComponent<UILabel>();
    m_baseStateLabel.text = m_status + " [E60000]" + Localizer.lookup("ui", "combatEnd_Pristine");

    baseInfo.FindChild("BaseLabel").GetComponent<UILabel>().text = baseLabel;
    m_progressBar = baseInfo.FindChild("ProgressBar").FindChild("Fill").GetComponent<UISprite>();
    m_progressBar.fillAmount = 0.0f;

    m_progressLabel = baseInfo.FindChild("ProgressBar").FindChild("Label").GetComponent<UILabel>();
    m_progressLabel.text = "0%";
    transform.FindChild("3DLogo").FindChild("CombatStateLabel").GetComponent<UILabel>().text =
      Localizer.lookup("ui", (isVictory ? "combatEnd_Victory" : "combatEnd_Defeat"));

    // The alliance block is shown only when the combat state names a target alliance, and its CR
    // label is cleared to empty.
    if(combat.CombatState.TargetAllianceInfo != null) {
      Transform allianceObj = utils.UnityUtils.getTransform(this.gameObject, "Alliance");
      allianceObj.gameObject.SetActive(true);

      utils.NGUIUtils.setLabel(allianceObj.gameObject, "Label Alliance", combat.CombatState.TargetAllianceInfo.Name);
      utils.NGUIUtils.setLabel(allianceObj.gameObject, "Label CR", string.Empty);

      allianceObj = utils.UnityUtils.getTransform(allianceObj.gameObject, "Sprite Insignia");
      AllianceBadge.CreateOnSprite(allianceObj.gameObject, combat.CombatState.TargetAllianceInfo.Insignia, true);
    }

    UITexture shield =  backgroundPanel.FindChild("Shield").GetComponent<UITexture>();
    shield.mainTexture = utils.TextureCache.getTexture("UI/Textures/" + (isVictory ? "Victory_01" : "Defeat_01"));
  }
}
