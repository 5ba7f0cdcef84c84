using System.Collections.Generic;
using UnityEngine;
using world;

namespace combat
{
    // The battlefield at rest: a press on the ground starts a gesture (GroundStart) that pans the
    // camera. Scouting, the gesture takes this layer's place and hands a new one back when it
    // ends; in a battle this layer stays under it (the ground layers add none back there), and a
    // press let go where it began is the player's order: the first drops the mechs there, each
    // later one sends them to that point, where they fight what is in range. A special ability
    // armed from its button (Ability NAME) takes the next gesture as its targets instead. The
    // button shows its ability active while it runs, charges up once it is done, and is dead
    // with its mech. Each order is recorded; a replay takes no orders but plays the recorded ones
    // (drop, move, useAbility).
    public class Idle : Engine.Layer
    {
        private const float TAP_DISTANCE = 0.05f;

        private Vector3 m_anchor;
        // The mechs' special abilities by owner; the one armed from its HUD button takes the next
        // gesture on the ground as its targets (its DragSelector), and runs each battle step.
        private static Dictionary<int, units.SpecialAbility> s_abilities = new Dictionary<int, units.SpecialAbility>();
        private static units.SpecialAbility s_armed;
        private units.DragSelector m_selector;
        private static List<units.SpecialAbility> s_running = new List<units.SpecialAbility>();

        public override void init()
        {
            base.init();
            world.WorldInput.instance.OnStart += onWorldInputStart;
            world.WorldInput.instance.OnMove += onWorldInputMove;
            world.WorldInput.instance.OnEnd += onWorldInputEnd;
            CombatDispatcher.instance.OnUnitKilled += onUnitKilled;
            s_abilities.Clear();
            s_armed = null;
        }

        public override void deinit()
        {
            world.WorldInput.instance.OnStart -= onWorldInputStart;
            world.WorldInput.instance.OnMove -= onWorldInputMove;
            world.WorldInput.instance.OnEnd -= onWorldInputEnd;
            CombatDispatcher.instance.OnUnitKilled -= onUnitKilled;
            foreach (units.SpecialAbility ability in s_running) ability.dispose();
            s_running.Clear();
            base.deinit();
        }

        public override void update(float time)
        {
            foreach (units.SpecialAbility ability in s_running.ToArray())
            {
                if (ability.update(time))
                {
                    s_running.Remove(ability);
                    ability.dispose();
                    setStatus(ability.Owner, CombatUI.ACTIVE, false);
                    if (CombatUI.Instance.AbilityButtonScripts.ContainsKey(ability.Owner)) CombatUI.Instance.playAbilityChargeUp(ability.Owner);
                }
            }
        }

        private static void setStatus(int id, int flag, bool set)
        {
            AbilityButton button;
            if (CombatUI.Instance.AbilityButtonScripts.TryGetValue(id, out button))
            {
                button.Status = set ? button.Status | flag : button.Status & ~flag;
                CombatUI.Instance.AbilitySpriteDirty = true;
            }
        }

        private void onUnitKilled(object data)
        {
            setStatus(((CombatDispatcher.UnitKilledData)data).id, CombatUI.DEAD, true);
        }

        private void onWorldInputStart(Vector3 pos)
        {
            m_anchor = pos;
            if (s_armed != null)
            {
                m_selector = s_armed.getSelector(utils.GroundUtils.getGroundPosition(pos));
                return;
            }
            if (CombatState.ScoutMode())
            {
                Engine.LayerManager.Current.removeLayer(this);
            }
            Engine.LayerManager.Current.addLayer(new world.GroundStart(pos));
        }

        private void onWorldInputMove(Vector3 pos)
        {
            if (m_selector != null) m_selector.drag(utils.GroundUtils.getGroundPosition(pos));
        }

        private void onWorldInputEnd(Vector3 pos)
        {
            if (m_selector != null)
            {
                CombatState.Replay.addEvent(new combat.replay.Ability(s_armed.Owner, m_selector.Targets));
                s_armed.Targets = m_selector.Targets;
                useAbility(s_armed);
                Debug.Log("[combat] " + s_armed.Template.Id + " over " + m_selector.Targets.Count + " points");
                CombatUI.Instance.setAbilityToggle(0);
                s_armed = null;
                m_selector = null;
                return;
            }
            if ((pos - m_anchor).sqrMagnitude > TAP_DISTANCE || CombatState.PhaseState != CombatState.EPhaseState.Active || CombatState.Mode == CombatState.EMode.Replay)
            {
                return;
            }
            Vector3 ground = utils.GroundUtils.getGroundPosition(pos);
            if (CombatState.Mechs.Count == 0)
            {
                deploy(ground);
            }
            else
            {
                CombatState.Replay.addEvent(new combat.replay.Move(ground));
                move(ground);
            }
        }

        public static void move(Vector3 ground)
        {
            foreach (GameObject mech in new List<GameObject>(Engine.ObjectManager.instance.PlayerMechs))
            {
                if (CombatDispatcher.instance.OnMove != null) CombatDispatcher.instance.OnMove(mech.GetInstanceID(), ground);
            }
        }

        public static void useAbility(int owner, List<units.DragSelector.Target> targets)
        {
            units.SpecialAbility ability;
            if (!s_abilities.TryGetValue(owner, out ability)) return;
            ability.Targets = targets;
            useAbility(ability);
        }

        private static void useAbility(units.SpecialAbility ability)
        {
            if (ability.execute())
            {
                s_running.Add(ability);
                setStatus(ability.Owner, CombatUI.ACTIVE, true);
            }
        }

        // The mechs that can fight are taken in from now on.
        private static void deploy(Vector3 ground)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            CombatState.StartingMechData = player.MechData.save(true);
            List<Mech> mechs = player.MechData.getAvailableMechs(false);
            List<float> damage = mechs.ConvertAll(m => player.MechData.getDamagePercent(m.Id));
            CombatState.Replay.addEvent(new combat.replay.Drop(ground, mechs, damage));
            drop(ground, mechs, damage);
        }

        // Each mech drops in a pod around the point, with the damage it carries (a replay's mechs
        // report none to the player's own).
        public static void drop(Vector3 ground, List<Mech> mechs, List<float> damage)
        {
            bool replay = CombatState.Mode == CombatState.EMode.Replay;
            for (int i = 0; i < mechs.Count; ++i)
            {
                Mech mech = mechs[i];
                GameObject prefab = utils.TemplateCache.getTemplate(mech.Template.Template);
                GameObject obj = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
                obj.name = mech.Template.Id;
                obj.transform.position = ground + Quaternion.Euler(0f, i * 360f / mechs.Count, 0f) * Vector3.forward * (mechs.Count > 1 ? 1.5f : 0f);
                units.MechBodyModule body = obj.AddComponent<units.MechBodyModule>();
                if (!replay) body.Mech = mech;
                body.setBaseHealth((int)mech.Template.BaseHealth);
                PlayerAI ai = obj.AddComponent<PlayerAI>();
                ai.Template = mech.Template;
                foreach (string id in mech.Template.Loadout)
                {
                    settings.ComponentTemplate component = settings.ComponentTemplate.getComponentTemplate(id);
                    if (component != null && component.Weapon != null) ai.Weapon = Weapon.Create(obj, WeaponTemplate.get(component.Weapon));
                }
                if (damage[i] > 0f) obj.SendMessage("StartingDamage", damage[i] * mech.Template.BaseHealth);
                obj.SetActive(false);
                units.DropPodMech.CreateDropPod(obj, i * 0.3f);
                CombatState.Mechs.Add(mech);
                CombatState.ReinforcementState.Add(0);
                CombatState.instance.DeployTimes[mech.Id] = utils.TimeUtils.getServerTime();
                if (mech.Template.SpecialAbility != null && replay) s_abilities[obj.GetInstanceID()] = units.SpecialAbility.create(obj, mech);
                else if (mech.Template.SpecialAbility != null) addAbility(obj, mech);
            }
            Debug.Log("[combat] " + mechs.Count + " mechs dropped at " + ground);
        }

        // The ability's button in the HUD's grid ("Ability " and the mech's name) arms it.
        private static void addAbility(GameObject obj, Mech mech)
        {
            int id = obj.GetInstanceID();
            s_abilities[id] = units.SpecialAbility.create(obj, mech);
            GameObject grid = CombatUI.Instance.AbilityGrid.gameObject;
            grid.SetActive(true);
            GameObject button = new GameObject("Ability " + mech.Template.Name);
            button.transform.parent = grid.transform;
            CombatUI.Instance.setAbilityButton(id, button);
            utils.NGUIUtils.setClick(button, () =>
            {
                if (Engine.ObjectManager.instance.destroyed(id)) return;
                s_armed = s_abilities[id];
                CombatUI.Instance.setAbilityToggle(id);
            }, true);
        }
    }
}
