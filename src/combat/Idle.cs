using System.Collections.Generic;
using UnityEngine;
using world;

namespace combat
{
    // The battlefield at rest: a press on the ground starts a gesture (GroundStart) that pans the
    // camera. Scouting, the gesture takes this layer's place and hands a new one back when it
    // ends; in a battle this layer stays under it (the ground layers add none back there), and a
    // press let go where it began is the player's order: the first drops the mechs there, each
    // later one sends them to that point, where they fight what is in range.
    public class Idle : Engine.Layer
    {
        private const float TAP_DISTANCE = 0.05f;

        private Vector3 m_anchor;

        public override void init()
        {
            base.init();
            world.WorldInput.instance.OnStart += onWorldInputStart;
            world.WorldInput.instance.OnEnd += onWorldInputEnd;
        }

        public override void deinit()
        {
            world.WorldInput.instance.OnStart -= onWorldInputStart;
            world.WorldInput.instance.OnEnd -= onWorldInputEnd;
            base.deinit();
        }

        private void onWorldInputStart(Vector3 pos)
        {
            m_anchor = pos;
            if (CombatState.ScoutMode())
            {
                Engine.LayerManager.Current.removeLayer(this);
            }
            Engine.LayerManager.Current.addLayer(new world.GroundStart(pos));
        }

        private void onWorldInputEnd(Vector3 pos)
        {
            if ((pos - m_anchor).sqrMagnitude > TAP_DISTANCE || CombatState.PhaseState != CombatState.EPhaseState.Active)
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
                foreach (GameObject mech in new List<GameObject>(Engine.ObjectManager.instance.PlayerMechs))
                {
                    if (CombatDispatcher.instance.OnMove != null) CombatDispatcher.instance.OnMove(mech.GetInstanceID(), ground);
                }
            }
        }

        // Each mech that can fight drops in a pod around the point, with the damage it carries, and
        // the battle counts it as taken in from now on.
        private static void deploy(Vector3 ground)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            CombatState.StartingMechData = player.MechData.save(true);
            List<Mech> mechs = player.MechData.getAvailableMechs(false);
            for (int i = 0; i < mechs.Count; ++i)
            {
                Mech mech = mechs[i];
                GameObject prefab = utils.TemplateCache.getTemplate(mech.Template.Template);
                GameObject obj = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
                obj.name = mech.Template.Id;
                obj.transform.position = ground + Quaternion.Euler(0f, i * 360f / mechs.Count, 0f) * Vector3.forward * (mechs.Count > 1 ? 1.5f : 0f);
                units.MechBodyModule body = obj.AddComponent<units.MechBodyModule>();
                body.Mech = mech;
                body.setBaseHealth((int)mech.Template.BaseHealth);
                PlayerAI ai = obj.AddComponent<PlayerAI>();
                ai.Template = mech.Template;
                foreach (string id in mech.Template.Loadout)
                {
                    settings.ComponentTemplate component = settings.ComponentTemplate.getComponentTemplate(id);
                    if (component != null && component.Weapon != null) ai.Weapon = Weapon.Create(obj, WeaponTemplate.get(component.Weapon));
                }
                float damage = player.MechData.getDamagePercent(mech.Id) * mech.Template.BaseHealth;
                if (damage > 0f) obj.SendMessage("StartingDamage", damage);
                obj.SetActive(false);
                units.DropPodMech.CreateDropPod(obj, i * 0.3f);
                CombatState.Mechs.Add(mech);
                CombatState.ReinforcementState.Add(0);
                CombatState.instance.DeployTimes[mech.Id] = utils.TimeUtils.getServerTime();
            }
            Debug.Log("[combat] " + mechs.Count + " mechs dropped at " + ground);
        }
    }
}
