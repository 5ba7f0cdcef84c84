using UnityEngine;

namespace combat
{
    // The battlefield at rest: a press on the ground starts a gesture that pans the camera; the
    // ground layers hand back the combat idle layer when it ends.
    public class Idle : Engine.Layer
    {
        public override void init()
        {
            base.init();
            world.WorldInput.instance.OnStart += onWorldInputStart;
        }

        public override void deinit()
        {
            world.WorldInput.instance.OnStart -= onWorldInputStart;
            base.deinit();
        }

        private void onWorldInputStart(Vector3 pos)
        {
            Engine.LayerManager.Current.removeLayer(this);
            Engine.LayerManager.Current.addLayer(new world.GroundStart(pos));
        }
    }
}
