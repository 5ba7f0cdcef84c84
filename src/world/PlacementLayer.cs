/*
 * Runs the placement of one new structure from layer init to teardown: init picks a start cell
 * with nearestFree and passes it to place, and the pointer handlers pass every later cell to place
 * too. place keeps m_x, m_z and m_valid current for onConfirm. Once confirmed, the model belongs
 * to the RPC callbacks instead of the layer, and release destroys it when the server answers.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world
{
    // Places a new structure picked in the build menu. Its model stands on the grid where it fits
    // nearest to the middle of the view; a drag on the world moves it (it stands under the pointer).
    // BuildGrid shows where it stands and whether it fits; while it does not, the world is told
    // (OnInvalidLocation, which disables the HUD's buttons) and confirming is refused. Confirming
    // pays the cost and asks the server to build it (world/place); the structure then stands under
    // construction until the end time the server gave, and a refusal gives the cost back. The back
    // key cancels it, as Button Cancel does.
    public class PlacementLayer : Engine.Layer
    {
        private const string WINDOW = "UI/Game/Placement";

        private ObjectTemplate m_template;
        private GameObject m_model;
        private GameObject m_window;
        private int m_x;
        private int m_z;
        private int m_size;
        /// <summary>
        /// Starts true, so the first invalid cell raises OnInvalidLocation; if the layer ends while
        /// invalid, deinit raises OnValidLocation to put the HUD back.
        /// </summary>
        private bool m_valid = true;

        public PlacementLayer(ObjectTemplate template)
        {
            m_template = template;
        }

        public override void init()
        {
            base.init();
            // Whole cells, at least 1: a size of 2.4 gives 2 and 0.3 gives 1; the same value goes
            // to every grid check and to Register and Unregister.
            m_size = Mathf.Max(1, Mathf.RoundToInt(m_template.Size));
            m_model = WorldSerializer.instantiate(m_template, 0, 0, 0);
            BuildGrid.Id = m_model.GetInstanceID();
            Vector3 view = WorldCamera.instance.Position;
            int x = Mathf.RoundToInt(view.x), z = Mathf.RoundToInt(view.z);
            nearestFree(ref x, ref z);
            place(x, z);
            // A press and a drag both move the model; deinit removes both handlers.
            WorldInput.instance.OnStart += onPointer;
            WorldInput.instance.OnMove += onPointer;

            m_window = NGUIUtils.Create(WINDOW);
            NGUIUtils.setLabel(m_window, "Label Name", m_template.Name);
            NGUIUtils.setClick(m_window, "Button Confirm", onConfirm);
            NGUIUtils.setClick(m_window, "Button Cancel", finish);
            Engine.ProcessManager.setOnBack(data => finish());
            Debug.Log("[base] placing " + m_template.Id + " at (" + m_x + ", " + m_z + ")");
        }

        public override void deinit()
        {
            WorldInput.instance.OnStart -= onPointer;
            WorldInput.instance.OnMove -= onPointer;
            // The model is destroyed here only while the layer still owns it; after a confirm,
            // m_model is null.
            Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
            Object.Destroy(m_window);
            if (m_model != null)
            {
                Object.Destroy(m_model);
            }
            BuildGrid.Id = -1;
            BuildGrid.SetPosition(BuildGrid.INVALID);
            if (!m_valid)
            {
                WorldDispatcher.instance.OnValidLocation();
            }
            base.deinit();
        }

        // The cell nearest to (x, z), in rings of growing size, where the structure fits.
        private void nearestFree(ref int x, ref int z)
        {
            // Each pass checks only the border of a square of half-width radius, so the first fit
            // lies on the smallest ring: radius 1 around (5, 5) checks the eight cells from (4, 4)
            // to (6, 6). If nothing up to WorldGrid.SIZE fits, x and z stay as given and place
            // marks them invalid.
            for (int radius = 0; radius < WorldGrid.SIZE; ++radius)
            {
                for (int j = z - radius; j <= z + radius; ++j)
                {
                    for (int i = x - radius; i <= x + radius; ++i)
                    {
                        if ((Mathf.Abs(i - x) == radius || Mathf.Abs(j - z) == radius) && fits(i, j))
                        {
                            x = i;
                            z = j;
                            return;
                        }
                    }
                }
            }
        }

        private bool fits(int x, int z)
        {
            // Rotation stays identity, matching the rotation 0 sent to the server and stored in
            // the entry.
            return WorldGrid.instance.validForBuild(0, m_template, x, z, Quaternion.identity, m_size);
        }

        private void onPointer(Vector3 pos)
        {
            // The ray is cut with the ground plane y = 0 and the hit point rounded to a cell; a
            // ray that misses the plane leaves the model where it is.
            Ray ray = Camera.main.ScreenPointToRay(pos);
            Plane ground = new Plane(Vector3.up, Vector3.zero);
            float distance;
            if (ground.Raycast(ray, out distance))
            {
                Vector3 point = ray.GetPoint(distance);
                place(Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.z));
            }
        }

        private void place(int x, int z)
        {
            m_x = x;
            m_z = z;
            m_model.transform.position = new Vector3(x, 0f, z);
            bool valid = fits(x, z);
            // The grid flag is refreshed on every move, but the world events fire only when
            // validity changes, so a drag across valid cells raises none.
            BuildGrid.VALID_PLACEMENT = valid;
            BuildGrid.SetPosition(m_model.transform.position);
            if (valid != m_valid)
            {
                m_valid = valid;
                if (valid) WorldDispatcher.instance.OnValidLocation();
                else WorldDispatcher.instance.OnInvalidLocation();
            }
        }

        private void onConfirm()
        {
            if (!m_valid)
            {
                Debug.Log("[base] " + m_template.Id + " can't be placed at (" + m_x + ", " + m_z + ")");
                return;
            }
            ObjectTemplate template = m_template;
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            // A failed spend takes nothing; the purchase dialog is offered, and after a successful
            // purchase onConfirm runs again unless the model has been destroyed meanwhile.
            if (player.spend(template.Cost, Player.EUpdateResourcesContext.Build, template.Id) != Player.EBuyStatus.Success)
            {
                ui.PurchaseResourcesController.Create(template.Cost, null, delegate(ui.PurchaseResourcesController.EResult result, object data)
                {
                    if (result == ui.PurchaseResourcesController.EResult.Success && m_model != null) onConfirm();
                }, null, "build " + template.Id, null);
                return;
            }

            // The model holds its cells until the server answers.
            GameObject model = m_model;
            // Clearing the field hands the model to the callbacks, so deinit leaves it alone.
            m_model = null;
            int x = m_x, z = m_z;
            WorldGrid.instance.Register(model.GetInstanceID(), x, z, m_size, template.PathType);
            net.ResponsePromise promise = rpc.World.place(template.Id, 0, x, 0f, z, 0, true);
            promise.onSuccess = delegate(object data)
            {
                Dictionary<string, object> reply = (Dictionary<string, object>)data;
                release(model, x, z);
                // The grid z is stored under key "y".
                Dictionary<string, object> entry = new Dictionary<string, object> {
                    { "id", reply["id"] }, { WorldSerializer.KEY_TEMPLATE, template.Id }, { "x", x }, { "y", z }, { "rotation", 0 },
                    { "state", "Building," + reply["end"] } };
                WorldSerializer.createStructure(entry, UserSerialization.ELocation.Home, true);
                Debug.Log("[base] " + template.Id + " " + reply["id"] + " placed at (" + x + ", " + z + "), built at " + reply["end"]);
            };
            promise.onFailure = delegate(int code)
            {
                release(model, x, z);
                // The cells are freed first, then the cost goes back to the player it was taken
                // from.
                UpgradeManager.refund(player, template.Cost);
                Debug.Log("[base] the server refused " + template.Id + " at (" + x + ", " + z + ") (" + code + ")");
            };
            finish();
        }

        private void release(GameObject model, int x, int z)
        {
            // A late reply may find WorldGrid gone; the model is destroyed either way.
            if (WorldGrid.instance != null)
            {
                WorldGrid.instance.Unregister(model.GetInstanceID(), x, z, m_size, m_template.PathType);
            }
            Object.Destroy(model);
        }

        private void finish()
        {
            // Shared by Cancel, the back key and a sent confirm.
            Engine.LayerManager.Current.removeLayer(this);
            WorldDispatcher.instance.OnSetStartingLayer();
        }
    }
}
