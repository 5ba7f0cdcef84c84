namespace loading
{
	// Tells a scene when its world is built and its assets are in: OnSceneCreated is called by the
	// scene once its objects exist, and raises OnLoadComplete (the assets load with the objects
	// here, so nothing is left to wait for); the scene then reports loadComplete.
	public class AsyncSceneLoader
	{
		public delegate void OnEvent();

		public static event OnEvent OnLoadComplete;

		// The user whose world the last completed load showed.
		private static int s_loadedUserId = 0;

		public static void OnSceneCreated()
		{
			if (OnLoadComplete != null)
			{
				OnLoadComplete();
			}
		}

		public static void loadComplete(int userId)
		{
			s_loadedUserId = userId;
			UnityEngine.Debug.Log("[AsyncSceneLoader] scene loaded for user " + userId);
		}
	}
}
