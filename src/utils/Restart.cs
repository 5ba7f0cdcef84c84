using UnityEngine;

namespace utils
{
    /// <summary>
    /// Restarts the client: what the game keeps across scenes is let go, and the first scene, the
    /// loading scene, is loaded again, so that the start-up batch runs from the beginning.
    /// </summary>
    public class Restart
    {
        public const string FIRST_SCENE = "Loading";

        public static void Perform()
        {
            Engine.ProcessManager.Dispose();
            rendering.FullScreenFade.DestroyAllFades();
            NGUIUtils.Dispose();
            title.ProgressBar.reset();

            Application.LoadLevel(FIRST_SCENE);
        }
    }
}
