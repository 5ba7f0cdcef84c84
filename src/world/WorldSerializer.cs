using System.Collections.Generic;
using UnityEngine;
using settings;

namespace world
{
    // Builds the objects of a world blob ({"map_index", "structures": [{"id", "template", "level",
    // "x", "y", "rotation", "state", "collected"}], "walls": [{"x", "y", "template", "destroyed"}]})
    // in the scene: each structure from its template's prefab at its cell, facing its rotation, with
    // the state machine of the location (home or away), held in the WorldGrid. At home a structure
    // starts in its saved state ("Building,END": as Statemachine.serialize writes it) and carries its
    // marker. A world loaded with active false (a replay) keeps its state machines: a death moves
    // them (Killed) as in the battle. save() writes the home base back into a blob. Away
    // structures and walls are fought over: each gets a body and an enemy brain.
    public class WorldSerializer
    {
        public const string KEY_STRUCTURES = "structures";
        public const string KEY_WALLS = "walls";
        public const string KEY_TEMPLATE = "template";
        public const string KEY_MARKERS = "markers";

        public static void load(object worldBlob, UserSerialization.ELocation location, bool active)
        {
            Dictionary<string, object> blob = worldBlob as Dictionary<string, object>;
            if (blob == null) return;

            int structures = 0, walls = 0, markers = 0;
            if (blob.ContainsKey(KEY_STRUCTURES))
            {
                foreach (object entry in (List<object>)blob[KEY_STRUCTURES])
                {
                    createStructure((Dictionary<string, object>)entry, location, active);
                    structures++;
                }
            }
            if (blob.ContainsKey(KEY_WALLS))
            {
                foreach (object entry in (List<object>)blob[KEY_WALLS])
                {
                    createWall((Dictionary<string, object>)entry, location);
                    walls++;
                }
            }
            if (location == UserSerialization.ELocation.Home && blob.ContainsKey(KEY_MARKERS))
            {
                foreach (object entry in (List<object>)blob[KEY_MARKERS])
                {
                    createMechMarker((Dictionary<string, object>)entry, ++markers);
                }
            }
            Debug.Log("[world] " + location + ": " + structures + " structures and " + walls + " walls built" + (markers > 0 ? ", " + markers + " mech markers" : ""));
        }

        public static GameObject createStructure(Dictionary<string, object> data, UserSerialization.ELocation location, bool active)
        {
            ObjectTemplate template;
            if (!ObjectTemplate.Templates.TryGetValue((string)data[KEY_TEMPLATE], out template))
            {
                Logger.Crash("unknown structure template " + data[KEY_TEMPLATE]);
                return null;
            }
            int x = getInt(data, "x");
            int z = getInt(data, "y");
            GameObject obj = instantiate(template, x, z, getInt(data, "rotation"));
            StoredDataModule module = obj.GetComponent<StoredDataModule>();
            module.Id = getInt(data, "id");
            module.Collected = data.ContainsKey("collected") ? System.Convert.ToInt64(data["collected"]) : 0;

            units.StateMachineAI ai;
            if (location == UserSerialization.ELocation.Home)
            {
                ai = obj.AddComponent<HomeStateMachineAI>();
                ai.SavedState = data.ContainsKey("state") ? data["state"] as string : null;
                obj.AddComponent<units.StructureMarker>();
                // The base's own structures are the player's objects of the scene (getObject finds the mech bay).
                Engine.ObjectManager.instance.registerPlayerUnit(obj);
            }
            else ai = obj.AddComponent<units.AwayStateMachineAI>();
            if (location == UserSerialization.ELocation.Away) addCombat(obj, template, combatAI(template));
            units.CommandShipModule.addShipToObject(obj, template);
            obj.SendMessage("SetTemplateName", template.Id, SendMessageOptions.DontRequireReceiver);

            WorldGrid.instance.Register(obj.GetInstanceID(), x, z, Mathf.Max(1, Mathf.RoundToInt(template.Size)), template.PathType);
            if (units.UnitFactory.OnObjectCreated != null) units.UnitFactory.OnObjectCreated(obj);
            return obj;
        }

        // The blob with the home base's structures as they stand now, each in its machine's state.
        public static Dictionary<string, object> save(object worldBlob)
        {
            Dictionary<string, object> old = worldBlob as Dictionary<string, object>;
            Dictionary<string, object> blob = old != null ? new Dictionary<string, object>(old) : new Dictionary<string, object>();
            List<object> structures = new List<object>();
            foreach (HomeStateMachineAI ai in Object.FindObjectsOfType<HomeStateMachineAI>())
            {
                StoredDataModule module = ai.GetComponent<StoredDataModule>();
                Vector3 pos = ai.transform.position;
                structures.Add(new Dictionary<string, object> {
                    { "id", module.Id }, { KEY_TEMPLATE, module.Template }, { "x", Mathf.RoundToInt(pos.x) }, { "y", Mathf.RoundToInt(pos.z) },
                    { "rotation", Mathf.RoundToInt(ai.transform.rotation.eulerAngles.y) }, { "collected", module.Collected },
                    { "state", ai.StateMachine != null ? ai.StateMachine.serialize() : ai.SavedState } });
            }
            blob[KEY_STRUCTURES] = structures;
            return blob;
        }

        // A mech fallen in the home base ({"x", "y", "d": the marker's data, units.MechMarkerModule}):
        // its marker, with a tap proxy ("Mech Marker N", its child: it goes with the marker) that stands
        // for tapping it.
        private static void createMechMarker(Dictionary<string, object> data, int n)
        {
            GameObject obj = new GameObject("MechMarker");
            obj.transform.position = new Vector3(getInt(data, "x"), 0f, getInt(data, "y"));
            obj.AddComponent<units.MechMarkerModule>();
            obj.SendMessage("Deserialize", data);
            GameObject tap = utils.UnityUtils.createUIObject("UI/Game/MechMarker");
            tap.name = "Mech Marker " + n;
            tap.transform.SetParent(obj.transform, false);
            utils.NGUIUtils.setClick(tap, () => obj.SendMessage(units.MechMarkerModule.CLICKED), true);
        }

        // Away walls can be broken in battle: they carry the wall module that keeps WallManager and
        // the grid up to date.
        private static void createWall(Dictionary<string, object> data, UserSerialization.ELocation location)
        {
            ObjectTemplate template;
            if (!ObjectTemplate.Templates.TryGetValue((string)data[KEY_TEMPLATE], out template)) return;
            int x = getInt(data, "x");
            int z = getInt(data, "y");
            GameObject obj = instantiate(template, x, z, 0);
            if (location != UserSerialization.ELocation.Home)
            {
                obj.AddComponent<EnemyWallModule>();
                addCombat(obj, template, typeof(EnemyWallAI));
            }
            WorldGrid.instance.Register(obj.GetInstanceID(), x, z, 1, template.PathType);
        }

        // A structure fought over: its body (health from the template) and its brain, which a
        // weapon makes a defence.
        private static void addCombat(GameObject obj, ObjectTemplate template, System.Type ai)
        {
            units.DefenseBodyModule body = obj.AddComponent<units.DefenseBodyModule>();
            body.setBaseHealth(template.Health);
            body.setTemplateId(template.Id, combat.CombatState.TutorialTarget != null);
            ((UnitAI)obj.AddComponent(ai)).SetTemplateData(template.Id, template);
        }

        // A structure's brain in battle: a beam reflector's, a spawner's, a defence's (a weapon) or
        // a plain structure's.
        private static System.Type combatAI(ObjectTemplate template)
        {
            if (template is BeamReflectorObjectTemplate) return typeof(units.BeamReflectorAI);
            if (template.SpawnWave != null) return typeof(SpawnerAI);
            return template.Weapon != null ? typeof(StaticAI) : typeof(EnemyStructureAI);
        }

        // The structure's model at its cell, keeping its template (StoredDataModule).
        public static GameObject instantiate(ObjectTemplate template, int x, int z, int rotation)
        {
            GameObject prefab = template.Template == null ? null : utils.TemplateCache.getTemplate(template.Template);
            GameObject obj = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
            obj.name = template.Id;
            obj.AddComponent<StoredDataModule>().Template = template.Id;
            obj.transform.position = new Vector3(x, 0f, z);
            obj.transform.rotation = Quaternion.Euler(0f, rotation, 0f);
            obj.transform.localScale = Vector3.one * template.DisplayScale;
            // The model's footprint, which what measures structures reads (the widest places the camera).
            BoxCollider box = obj.GetComponent<BoxCollider>() ?? obj.AddComponent<BoxCollider>();
            box.size = Vector3.one * Mathf.Max(1f, template.Size);
            return obj;
        }

        private static int getInt(Dictionary<string, object> data, string key)
        {
            return data.ContainsKey(key) ? System.Convert.ToInt32(data[key]) : 0;
        }
    }
}
