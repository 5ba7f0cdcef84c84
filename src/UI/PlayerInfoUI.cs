/*
 * Fills the player name, rank and level labels under a parent object, and offers static helpers
 * for the HUD's alliance controls. During a replay the labels take the recorded attacker's name,
 * rating and rank once. Otherwise the name comes from the live user and is rewritten on each
 * dispatcher name change until dispose detaches the handler. The static helpers gate the alliance
 * screen on command rank and set the leaderboard button, the alliance button and the alliance
 * badge from tutorial progress and alliance membership.
 */
using UnityEngine;
using combat;
using settings;
using utils;
using world;
using System.Collections.Generic;
using Engine;
using world.alliance;
using Object = UnityEngine.Object;

namespace UI
{
    public class PlayerInfoUI
    {
        GameObject m_parent;

        public PlayerInfoUI(GameObject parent)
        {
            m_parent = parent;
            // Replay mode writes the stored attacker values and subscribes to nothing, so these
            // labels never change afterwards.
            if (CombatState.Mode == CombatState.EMode.Replay)
            {
                NGUIUtils.setLabel(parent, "Label PlayerName", CombatState.Replay.AttackerName);
                NGUIUtils.setLabel(parent, "Label Rank", CombatState.Replay.AttackerRating);
                NGUIUtils.setLabel(parent, "Label PlayerLevel", CombatState.Replay.AttackerRank);
            }
            else
            {
                updateName();
                UIDispatcher.Instance.OnNameChanged += onNameChanged;               
            }
        }

        public void dispose()
        {
            // Call this before dropping the instance. m_parent is cleared next, so updateName must
            // not run after this.
            UIDispatcher.Instance.OnNameChanged -= onNameChanged;
            m_parent = null;
        }        
        
        public void updateName()
        {
            NGUIUtils.setLabel(m_parent, "Label PlayerName", net.CYTATEC.instance.getUserName());
        }

        private void onNameChanged()
        {            
            updateName();
        }
        
        public static bool allianceClicked()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            
            // Below the unlock rank a notice popup is queued and false is returned, so callers
            // should open the alliance screen only on true.
            if (player.CommandRank < Settings.AllianceUnlockCR)
            {                
                // One substitution dictionary fills the unlock value into both the body text and
                // the header text.
                Dictionary<string, string> d = Localizer.sub("value", Settings.AllianceUnlockCR.ToString());
                PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "alliance_notActive", d), PopupLayer.EType.Ok);
                popup.Header = Localizer.lookup("notices", "alliance_notActiveHeader", d);
                popup.Icon = "ic_Alliance";
                LayerManager.Current.addLayer(popup);
                return false;
            }
            return true;
        }

        public static void updateAllianceButtons()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            Transform trans = UnityUtils.getTransform(NGUIUtils.HUD, "Button Leaderboards");
            Transform allianceTrans = UnityUtils.getTransform(NGUIUtils.HUD, "Button Alliance");
            // Until tutorial step 22 is done, both buttons are hidden. Once it is done, the
            // alliance button always shows and leaderboards shows only at or above the unlock
            // rank.
            if (player.TutorialData.isDone(22))
            {
                trans.gameObject.SetActive(player.CommandRank >= Settings.AllianceUnlockCR);
                allianceTrans.gameObject.SetActive(true);
                Transform iconTrans = UnityUtils.getTransform(allianceTrans.gameObject, "Sprite");
                
                // The insignia is drawn only when both the player's alliance and the static player
                // alliance are set; otherwise the badge sprite is hidden.
                if (player.Alliance != null && world.alliance.Alliance.PlayerAlliance != null)
                {
                    AllianceBadge.CreateOnSprite(iconTrans.gameObject, world.alliance.Alliance.PlayerAlliance.Info.Insignia, true);
                    AllianceBadge.showBadge(iconTrans, true);
                }
                else
                {
                    AllianceBadge.showBadge(iconTrans, false);
                }
            }
            else
            {
                trans.gameObject.SetActive(false);
                allianceTrans.gameObject.SetActive(false);               
            }
        }    
    }
}
