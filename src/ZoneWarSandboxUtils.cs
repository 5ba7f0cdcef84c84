/*
 * Turns a sector's grid column and row into a position on a hex grid: columns are 0.75 apart, rows
 * about 0.866, and odd columns shift half a row, so (1, 1) lands at x 0.75, z about 1.299.
 */
using UnityEngine;

public class ZoneWarSandboxUtils
{
    public static Vector3 CalculateSectorPosition(int x, int y)
    {
        float outerRadius = ZoneWarSandboxSector.SECTOR_SIZE;
        float innerRadius = (Mathf.Sqrt(3) / 2.0f) * outerRadius;

        Vector3 position = Vector3.forward * y * innerRadius;
        position.x = x * outerRadius * 0.75f;

        // C# % keeps the dividend's sign, so -1 % 2 is -1 and negative odd columns shift too.
        if (IsOdd(x)) position.z += innerRadius * 0.5f;

        return position;
    }

    public static bool IsOdd(int value)
    {
        return value % 2 != 0;
    }
}
