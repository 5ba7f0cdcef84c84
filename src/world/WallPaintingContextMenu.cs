namespace world
{
    // The menu for placing walls. STYLE is how walls are placed: 0 one at a tap, 1 a line between
    // two taps, 2 painted by dragging over the ground (the ground layers then wait for the next
    // stroke instead of going idle).
    public class WallPaintingContextMenu
    {
        public static int STYLE = 0;
    }
}
