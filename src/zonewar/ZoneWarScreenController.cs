/*
 * Builds the zone war screen from a prefab and keeps its labels in step with ZoneWarManager. Start
 * wires a click for each hex and for the Join, Remove and Close buttons, plus the back action. It
 * then subscribes refresh to the static OnChanged event, so each reply the manager reads redraws
 * the screen. refresh and every click go through ZoneWarManager.Instance, so the manager must be
 * initialised before the screen starts. OnDestroy drops the subscription, and onClose puts the
 * default back action back before the screen is destroyed.
 */
using UnityEngine;
using Engine;
using settings;
using utils;
using world;

namespace zonewar
{
    // The zone war screen of the base: the two alliances, how many hexes the player's alliance holds
    // and the victory points they are worth, and a row for each hex ("Hex x,y") telling its holder
    // and its score (ZoneWarSettings.VictoryAmount and CounterAmount). Join or leave the war; a tap on
    // a hex places the player there, Button Remove takes him off. Closing it hands the base back to
    // its starting layers.
    public class ZoneWarScreenController : MonoBehaviour
    {
        private const string PREFAB = "UI/ZoneWar/ZoneWarScreen";

        public static void Create()
        {
            GameObject screen = NGUIUtils.Create(PREFAB, 1);
            screen.AddComponent<ZoneWarScreenController>();
        }

        private void Start()
        {
            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "zoneWar_Title"));
            for (int y = 0; y < ZoneWarSettings.MapSize; y++)
            {
                for (int x = 0; x < ZoneWarSettings.MapSize; x++)
                {
                    // These are per-iteration copies. A C# for loop shares one variable across all
                    // iterations, so lambdas that captured x and y directly would all see their
                    // final values.
                    int hexX = x, hexY = y;
                    NGUIUtils.setClick(gameObject, "Hex " + x + "," + y, () => ZoneWarManager.Instance.placeMember(hexX, hexY));
                }
            }
            NGUIUtils.setClick(gameObject, "Button Join", onJoin);
            NGUIUtils.setClick(gameObject, "Button Remove", () => ZoneWarManager.Instance.removeMember());
            NGUIUtils.setClick(gameObject, "Button Close", onClose);
            ProcessManager.setOnBack(data => onClose());
            // OnChanged is static and keeps this handler alive. OnDestroy must remove it, or a
            // later reply would call refresh on a destroyed screen.
            ZoneWarManager.OnChanged += refresh;
            refresh();
        }

        private void OnDestroy()
        {
            ZoneWarManager.OnChanged -= refresh;
        }

        private void refresh()
        {
            ZoneWarState state = ZoneWarManager.Instance.State;
            string alliance = ZoneWarManager.Instance.AllianceId;
            int held = 0;
            int points = 0;
            int victory = 0;
            for (int y = 0; y < ZoneWarSettings.MapSize; y++)
            {
                for (int x = 0; x < ZoneWarSettings.MapSize; x++)
                {
                    string owner = state.HexStates(x, y).getOwningAlliance();
                    string text = "";
                    if (owner != null)
                    {
                        // A held hex relies on the reply naming its holder both in Names and in
                        // that hex's Members.
                        text = state.Names[owner] + ": " + state.HexStates(x, y).Members[owner].Count + " placed, victory "
                            + ZoneWarSettings.VictoryAmount(x, y) + ", counter " + ZoneWarSettings.CounterAmount(x, y) + ", " + ZoneWarSettings.getHex(x, y).VictoryPoints + " points";
                    }
                    NGUIUtils.setLabel(gameObject, "Hex " + x + "," + y, text);
                    // Only hexes held by the player's alliance are totalled. For example, two held
                    // hexes worth 3 and 5 points, with victory amounts 10 and 20, give "8 points,
                    // victory 30".
                    if (owner != alliance) continue;
                    ++held;
                    points += ZoneWarSettings.getHex(x, y).VictoryPoints;
                    victory += ZoneWarSettings.VictoryAmount(x, y);
                }
            }
            NGUIUtils.setLabel(gameObject, "Label Sides", string.Join(" vs ", new System.Collections.Generic.List<object>(state.Names.Values).ConvertAll(n => n.ToString()).ToArray()));
            NGUIUtils.setLabel(gameObject, "Label Hexes", held.ToString());
            NGUIUtils.setLabel(gameObject, "Label Points", points + " points, victory " + victory);
            // onJoin makes the same hasJoined test, so the label always names the action a tap
            // will take.
            NGUIUtils.setLabel(gameObject, "Button Join", ZoneWarManager.Instance.hasJoined() ? "Leave" : "Join");
        }

        private void onJoin()
        {
            if (ZoneWarManager.Instance.hasJoined()) ZoneWarManager.Instance.leave();
            else ZoneWarManager.Instance.join();
        }

        private void onClose()
        {
            // The default back action is restored first. Otherwise the back key would still call
            // onClose on a screen that is gone.
            ProcessManager.setOnBack(ProcessManager.DefaultOnBack);
            Destroy(gameObject);
            if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnSetStartingLayer != null)
            {
                WorldDispatcher.instance.OnSetStartingLayer();
            }
        }
    }
}
