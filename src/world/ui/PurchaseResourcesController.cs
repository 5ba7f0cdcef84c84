using System.Collections.Generic;
using Engine;
using Platform;
using UI;
using UnityEngine;
using utils;

namespace world.ui
{
    // What the player lacks of a cost (plasma, credits, influence): the plasma and credits are bought
    // for influence (Settings.resourcesCost, player/buy_resources) once the player says yes; the
    // influence lacking for that, or for the cost itself, opens the influence purchase screen. The
    // caller is told how it ended (after a purchase of influence it asks again, and the resources
    // are bought).
    public class PurchaseResourcesController : MonoBehaviour
    {
        public enum EResult
        {
            Success,
            Failure,
            Cancel,
        }

        public delegate void OnEvent(EResult result, object data);

        private const string DEFAULT_BODY = "ui:influencePurchase_Common_Body";
        private static readonly string[] RESOURCE_KEYS = { "plasma", "credits", "influence" };

        private OnEvent m_onEvent;
        private object m_data;
        private string m_reason;
        private List<Camera> m_cameras;
        private List<GameObject> m_disabledList;

        // body is a "section:label" key with a {value} for the influence lacking; null takes the
        // common one. cameras and disabledList go onto the screen's blurred backdrop.
        public static PurchaseResourcesController Create(int[] cost, string body, OnEvent onEvent, object data, string reason, GameObject target, List<Camera> cameras = null, List<GameObject> disabledList = null)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player == null || !PurchaseManager.enabled || !PurchaseManager.permission)
            {
                Debug.Log("[PurchaseResources] " + reason + ": the store is not available");
                if (onEvent != null) onEvent(EResult.Failure, data);
                return null;
            }

            int[] missing = getMissing(player, cost);
            if (CostUtils.numCosts(missing) == 0)
            {
                if (onEvent != null) onEvent(EResult.Success, data);
                return null;
            }

            Debug.Log("[PurchaseResources] " + reason + ": missing " + string.Join(",", missing));
            int price = settings.Settings.resourcesCost(missing);
            int lacking = Mathf.Max(0, (cost.Length > 2 ? cost[2] : 0) + price - player.getResource(2));
            if (lacking == 0)
            {
                Dictionary<string, string> subs = getSubs(missing);
                subs.Add("cost", price.ToString());
                PopupLayer popup = new PopupLayer(Localizer.lookup("ui", "purchaseResources_body", subs), PopupLayer.EType.YesNo, delegate(PopupLayer.EResult answer, object unused)
                {
                    if (answer == PopupLayer.EResult.Yes) buyResources(missing, price, onEvent, data, reason);
                    else if (onEvent != null) onEvent(EResult.Cancel, data);
                });
                popup.AdditionalCameras.Add(NGUIUtils.UiCam);
                LayerManager.Current.addLayer(popup);
                return null;
            }
            PurchaseResourcesController controller = null;
            GetResourcesController screen = GetResourcesController.BuyInfluence(new int[] { missing[0], missing[1], lacking }, body != null ? body : DEFAULT_BODY,
                delegate(bool success, object unused) { controller.onScreenClosed(success); }, null, target);
            screen.MissingResources = missing;

            controller = screen.gameObject.AddComponent<PurchaseResourcesController>();
            controller.m_onEvent = onEvent;
            controller.m_data = data;
            controller.m_reason = reason;
            controller.m_cameras = cameras;
            controller.m_disabledList = disabledList;
            controller.enabled = cameras != null || disabledList != null;
            return controller;
        }

        // The substitutions of "ui"/"purchaseResources_title": {plasma}, {credits}, {influence}
        // and {value}, the resources lacking as "amount name" joined by commas.
        public static Dictionary<string, string> getSubs(int[] missing)
        {
            Dictionary<string, string> subs = new Dictionary<string, string>();
            List<string> parts = new List<string>();
            for (int i = 0; i < CostUtils.NUM_RESOURCES; ++i)
            {
                int amount = i < missing.Length ? missing[i] : 0;
                string value = TextUtils.getResourceString(i, amount);
                subs.Add(RESOURCE_KEYS[i], value);
                if (amount > 0)
                {
                    string name = TextUtils.getResourceName(i);
                    parts.Add(value + " " + (name != null ? name : RESOURCE_KEYS[i]));
                }
            }
            subs.Add("value", string.Join(", ", parts.ToArray()));
            return subs;
        }

        // The plasma and credits missing, for their price in influence.
        private static void buyResources(int[] missing, int price, OnEvent onEvent, object data, string reason)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            int[] bought = { missing[0], missing[1], -price };
            for (int i = 0; i < bought.Length; ++i)
            {
                player.updateResources(i, bought[i], Player.EUpdateResourcesContext.Purchase, null);
            }
            net.ResponsePromise promise = rpc.Player.buy_resources(new int[] { missing[0], missing[1], 0 }, player.resources(), reason, null);
            promise.onSuccess = delegate(object reply)
            {
                Debug.Log("[PurchaseResources] " + reason + ": bought " + missing[0] + "," + missing[1] + " for " + price + " influence");
                if (onEvent != null) onEvent(EResult.Success, data);
            };
            promise.onFailure = delegate(int code)
            {
                for (int i = 0; i < bought.Length; ++i)
                {
                    player.updateResources(i, -bought[i], Player.EUpdateResourcesContext.Sync, null);
                }
                if (onEvent != null) onEvent(EResult.Failure, data);
            };
        }

        private static int[] getMissing(Player player, int[] cost)
        {
            int[] have = player.resources();
            int[] missing = CostUtils.createCosts(0);
            for (int i = 0; i < missing.Length && i < cost.Length; ++i)
            {
                missing[i] = Mathf.Max(0, cost[i] - (i < have.Length ? have[i] : 0));
            }
            return missing;
        }

        // The screen makes its blurred backdrop in its own Start; the extra cameras and hidden
        // objects go onto it once it is there.
        private void Update()
        {
            foreach (BlurredBackBufferDeferred blur in FindObjectsOfType<BlurredBackBufferDeferred>())
            {
                if (blur.Parent == transform)
                {
                    blur.AddCamera(m_cameras);
                    blur.AddToDisabledList(m_disabledList);
                    enabled = false;
                }
            }
        }

        private void onScreenClosed(bool success)
        {
            Debug.Log("[PurchaseResources] " + m_reason + (success ? ": purchased" : ": cancelled"));
            OnEvent onEvent = m_onEvent;
            m_onEvent = null;
            if (onEvent != null) onEvent(success ? EResult.Success : EResult.Cancel, m_data);
        }
    }
}
