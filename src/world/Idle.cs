using UnityEngine;

namespace world
{
    // The base at rest: the first press on the ground starts a gesture (a tap or a pan) in
    // GroundStart, which hands back a new Idle when it ends.
    public class Idle : Engine.Layer
    {
        public override void init()
        {
            base.init();
            Debug.Log("[world] idle");
            // Home at rest after the tutorial's completed attack: the home intro is done.
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player.TutorialData.isDone((int)settings.Tutorial.eStep.CompleteAttack))
            {
                player.TutorialData.complete((int)settings.Tutorial.eStep.HomeIntro, true);
            }
            WorldInput.instance.OnStart += onWorldInputStart;
        }

        public override void deinit()
        {
            WorldInput.instance.OnStart -= onWorldInputStart;
            WorldDispatcher.idleEnded();
            base.deinit();
        }

        private void onWorldInputStart(Vector3 pos)
        {
            Engine.LayerManager.Current.removeLayer(this);
            Engine.LayerManager.Current.addLayer(new GroundStart(pos));
        }
    }
}
