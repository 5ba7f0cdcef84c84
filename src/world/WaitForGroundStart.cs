using UnityEngine;

namespace world
{
    // While walls are painted by dragging (WallPaintingContextMenu.STYLE 2) the base is not idle:
    // the menu stays open and the next press on the ground starts the next stroke.
    public class WaitForGroundStart : Engine.Layer
    {
        public override void init()
        {
            base.init();
            WorldInput.instance.OnStart += onWorldInputStart;
        }

        public override void deinit()
        {
            WorldInput.instance.OnStart -= onWorldInputStart;
            base.deinit();
        }

        private void onWorldInputStart(Vector3 pos)
        {
            Engine.LayerManager.Current.removeLayer(this);
            Engine.LayerManager.Current.addLayer(new GroundStart(pos));
        }
    }
}
