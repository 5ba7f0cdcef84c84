using UnityEngine;
using settings;
using utils;
using world;

namespace zonewar
{
    // The zone war screen of the base: how many hexes the player's alliance holds and the victory
    // points they are worth. Closing it hands the base back to its starting layers.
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
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            int held = 0;
            int points = 0;
            if (ZoneWarManager.Instance != null && player != null && !string.IsNullOrEmpty(player.Alliance))
            {
                for (int y = 0; y < ZoneWarSettings.MapSize; y++)
                {
                    for (int x = 0; x < ZoneWarSettings.MapSize; x++)
                    {
                        if (ZoneWarManager.Instance.State.HexStates(x, y).getOwningAlliance() != player.Alliance) continue;
                        ++held;
                        points += ZoneWarSettings.getHex(x, y).VictoryPoints;
                    }
                }
            }
            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "zoneWar_Title"));
            NGUIUtils.setLabel(gameObject, "Label Hexes", held.ToString());
            NGUIUtils.setLabel(gameObject, "Label Points", points.ToString());
            NGUIUtils.setClick(gameObject, "Button Close", onClose);
        }

        private void onClose()
        {
            Destroy(gameObject);
            if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnSetStartingLayer != null)
            {
                WorldDispatcher.instance.OnSetStartingLayer();
            }
        }
    }
}
