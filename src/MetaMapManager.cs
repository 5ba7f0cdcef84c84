using UnityEngine;

// The meta map scene's planet: the root of the navigation objects, the planet's texture, and where
// a hex of the map (column x, row y, odd rows shifted half a hex) sits on the planet's surface.
public class MetaMapManager : MonoBehaviour
{
    private const float PLANET_RADIUS = 10f;
    private const float HEX_DEGREES = 6f;

    public static GameObject NavigationRoot = null;
    public static Texture PlanetTexture = null;

    void Awake()
    {
        NavigationRoot = gameObject;
        PlanetTexture = Resources.Load("Meta2/Textures/Planet") as Texture;
    }

    void OnDestroy()
    {
        if (NavigationRoot == gameObject)
        {
            NavigationRoot = null;
            PlanetTexture = null;
        }
    }

    // position is on the surface; rotation turns a mesh's up (y) axis out of the planet.
    public static void WorldPositionFromHex(int x, int y, out Vector3 position, out Quaternion rotation)
    {
        float theta = (x + ((y & 1) != 0 ? 0.5f : 0f)) * HEX_DEGREES;
        float phi = y * HEX_DEGREES * 0.866f;
        Quaternion orbit = Quaternion.Euler(phi, -theta, 0f);
        position = orbit * (Vector3.back * PLANET_RADIUS);
        rotation = orbit * Quaternion.Euler(-90f, 0f, 0f);
    }
}
