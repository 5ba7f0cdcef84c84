/*
 * Shows one boost's header and countdown on a given UI object. The constructor picks the localized
 * header from the boost type, and update, called repeatedly, reads the home player's remaining
 * time and shows or hides the object.
 */
using world;
using UI;
using utils;

using UnityEngine;

namespace UI {
  public class BoostUI {
    public const int BOOST_INFLUENCE = 0;
    public const int BOOST_XP        = 1;
    public const int BOOST_REPAIR    = 2;

    private GameObject m_parent;
    private int m_type;

    public BoostUI(GameObject parent, int type) {
      m_parent = parent;
      m_type = type;
      string key = string.Empty;
      switch (type) {
        case BOOST_INFLUENCE:
          key = "boostInfluenceHeader";
          break;
        case BOOST_XP:
          key = "boostXPHeader";
          break;
        case BOOST_REPAIR:
          key = "boostRepairHeader";
          break;
      }
      NGUIUtils.setLabel(parent, "Label Header", Localizer.lookup("ui", key));
    }

    public void update() {
      Player player = Player.getPlayer(UserSerialization.ELocation.Home);
      long time = 0;

      switch (m_type) {
        case BOOST_INFLUENCE:
          time = player.Boosts.getMeritRemainingTime();
          break;
        case BOOST_XP:
          time = player.Boosts.getXPRemainingTime();
          break;
      }

      // Repair has no timer case, so its time stays zero and its panel is always hidden; the
      // active state is only toggled when it changes.
      if (time != 0) {
        if ( ! m_parent.activeSelf) {
          m_parent.SetActive(true);
        }
        NGUIUtils.setLabel(m_parent, "Label Timer", TimeUtils.format(time));
      } else if (m_parent.activeSelf) {
        m_parent.SetActive(false);
      }
    }
  }
}
