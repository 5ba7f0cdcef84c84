// Depths of the screens made with NGUIUtils.Create: the panel depth a window's prefab is raised to.
public static class UI_LAYOUT
{
	// A full screen window over the HUD (inbox, alliance, leaderboards).
	public const int STANDARD = 1;
}
