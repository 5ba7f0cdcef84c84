/*
 * Drives single game components frame by frame and checks the numbers they produce: meshes handed
 * to Graphics, GUI rects, material values, transforms and object lifetimes. ComponentTest routes
 * Debug output into a per-test log and offers helpers to build objects as a prefab would (Child,
 * Part, Place), register blank bundles, parse single-quoted JSON configs and step the loop in 1/30
 * s frames. Each test sets up the statics its component reads, such as templates, dispatchers and
 * managers, then steps a counted number of frames. It asserts values worked out from that elapsed
 * time. Several tests put shared statics back at the end so later tests start from defaults.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The components that a scene or a prefab carries, each placed on an object as its prefab or
// scene would place it (or made by the game's own code), run on the engine stand-in's frames;
// each test reads what the component computed.
public abstract class ComponentTest : EngineTest, System.IDisposable
{
    /// <summary>
    /// One frame is 1/30 s, so Frames(15) is half a second and Frames(30) is one second. The
    /// timings asserted below are worked from this step.
    /// </summary>
    protected const float FRAME = 1f / 30f;
    protected readonly System.IO.StringWriter Log = new System.IO.StringWriter();

    /// <summary>
    /// Debug output goes to this test's own writer until Dispose restores the console.
    /// </summary>
    protected ComponentTest() { Debug.Output = Log; }

    /// <summary>
    /// Declared new and with System.IDisposable listed again on the class, so the interface call
    /// that xUnit makes lands here. The console is restored before EngineTest's Dispose runs.
    /// </summary>
    public new void Dispose()
    {
        Debug.Output = System.Console.Out;
        base.Dispose();
    }

    protected static Dictionary<string, object> Json(string json)
    {
        // Single quotes become double quotes, so configs can be written inline without escaping. A
        // literal apostrophe therefore cannot appear in a value.
        return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json.Replace('\'', '"'));
    }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineLoop.Frame(FRAME);
    }

    protected static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        GameObject child = new GameObject(name, components);
        // With worldPositionStays false, the child keeps an identity local transform and sits at
        // its parent's position.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // A renderer under parent, in a material of its own of that colour.
    protected static Renderer Part(GameObject parent, string name, Color color)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(parent.transform, false);
        Renderer r = part.AddComponent<MeshRenderer>();
        // Each part gets a material of its own, named after the part, so colour changes on one
        // renderer don't reach another and draws can be found by material name.
        r.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = name, color = color };
        return r;
    }

    // A component as its prefab holds it: its fields set before it wakes.
    protected static T Place<T>(GameObject go, System.Action<T> set) where T : Component
    {
        // Adding the component to an inactive object delays its wake-up. The fields are set before
        // reactivating, so the component wakes as it would from a prefab with them already filled
        // in.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    // Art is not written: the bundles the game names load blank.
    protected static void Bundles(params string[] names)
    {
        // Each name is registered with an empty AssetBundle, so loads the component makes from it
        // find the bundle.
        foreach (string name in names) assets.AssetBundles.Instance.addBundle(name, new AssetBundle());
    }
}

public class DecalTests : ComponentTest
{
    [Fact]
    public void TheCommandShipsShadowFollowsTheShipAndIsDrawnInOneMeshPerMaterial()
    {
        Bundles("units", "structures");
        settings.ObjectTemplate.Init(Json("{'objects': {'cship01': {'Class': 'CommandShipObjectTemplate', 'ShipTemplate': 'units:prefabs/CommandShip01'}}}"));
        settings.UpgradeMatrix.PreInit();
        settings.UpgradeMatrix.Init(Json("{'upgradeMatrix': {}}"));
        DecalManager.Init();
        new GameObject("Main Camera").AddComponent<DecalRenderer>();
        GameObject structure = new GameObject("cship01");
        structure.transform.position = new Vector3(20f, 0f, 30f);
        units.CommandShipModule.addShipToObject(structure, settings.ObjectTemplate.Templates["cship01"]);
        // One frame lets the decal renderer gather the ship's shadow and draw it.
        Frames(1);

        var drawn = Graphics.Drawn.Single(d => d.material != null && d.material.name == "StructureShadowAtlas");
        Vector3[] quad = drawn.mesh.vertices;
        // The shadow is a quad of half-size 6 around the ship at (20, 30): corners at (20-6, 36)
        // and (20+6, 24), just above the ground at y 0.1.
        Assert.Equal(new Vector3(14f, 0.1f, 36f), quad[0]);
        Assert.Equal(new Vector3(26f, 0.1f, 24f), quad[3]);
        // The 13th cell of the 4x4 shadow atlas.
        Assert.Equal(new Vector2(0.25f, 0f), drawn.mesh.uv[0]);

        // Lifted halfway to its end height, the ship's shadow grows by a quarter and darkens.
        structure.transform.position = new Vector3(30f, 2.5f, 30f);
        Frames(1);
        drawn = Graphics.Drawn.Single(d => d.material != null && d.material.name == "StructureShadowAtlas");
        // The half-size is now 7.5, that is 6 × 1.25, around (30, 30), and the height 0.1 scales
        // by the same 1.25 to 0.125.
        Assert.Equal(new Vector3(22.5f, 0.125f, 37.5f), drawn.mesh.vertices[0]);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), drawn.mesh.colors[0]);
    }
}

public class TerrainTests : ComponentTest
{
    static readonly Color GREEN = new Color(0f, 1f, 0f), BLUE = new Color(0f, 0f, 1f);

    static Texture2D Solid(Color c)
    {
        // 64 pixels square, the size of one atlas cell: the second cell starts at x 64.
        Texture2D t = new Texture2D(64, 64);
        t.SetPixels(Enumerable.Repeat(c, 64 * 64).ToArray());
        return t;
    }

    [Fact]
    public void TheTerrainIsOneQuadPerValueWithACellOfTheAtlasForEachMixOfTextures()
    {
        // The scene's ManagerUpdater, with its template: texture 0 on the left pixel, texture 1 on the right.
        GameObject scene = new GameObject("ManagerUpdater");
        TerrainAtlasTemplate template = scene.AddComponent<TerrainAtlasTemplate>();
        template.AtlasValues = new Texture2D(2, 1);
        template.AtlasValues.SetPixels(new[] { new Color(5f / 255f, 0f, 0f), new Color(15f / 255f, 0.5f, 0f) });
        template.Texture1 = Solid(Color.red);
        template.Texture2 = Solid(GREEN);
        // Textures 3 and 4 share one blue texture.
        template.Texture3 = template.Texture4 = Solid(BLUE);
        ManagerUpdater updater = scene.AddComponent<ManagerUpdater>();
        updater.template = template;
        updater.TerrainMaterial = new Material(Shader.Find("Terrain"));
        Frames(1);

        Mesh terrain = Graphics.Drawn.Single(d => d.material == updater.TerrainMaterial).mesh;
        // Eight vertices are two quads of four, one per pixel of the 2×1 AtlasValues.
        Assert.Equal(8, terrain.vertexCount);
        // The right pixel is all texture 1: the second cell of the atlas, pure green.
        Assert.Equal(new Vector2(65f / 2048f, 1f / 2048f), terrain.uv[4]);
        Texture2D atlas = (Texture2D)updater.TerrainMaterial.GetTexture("_MainTex");
        Assert.Equal(GREEN, atlas.GetPixel(64 + 10, 10));
        // The left pixel blends red into green across its cell.
        Assert.Equal(GREEN, atlas.GetPixel(0, 0));
        // x 32 is halfway across the 64-pixel cell, so red and green are mixed evenly there.
        Assert.Equal(Color.Lerp(GREEN, Color.red, 0.5f), atlas.GetPixel(32, 10));
    }

    [Fact]
    public void TheCellsThatBuildingsTakeShowInTheConstructionMaskAndOneCellGapsCloseUp()
    {
        world.WorldGrid.Init();
        rendering.TerrainGridTexture.Init();
        // The mask is read right after each Register and Unregister with no frame between, so the
        // grid writes it at once.
        Texture2D mask = Resources.Load<Texture2D>("World/ConstructionMask");
        world.WorldGrid.instance.Register(1, 20, 30, 3, 0);
        world.WorldGrid.instance.Register(2, 10, 10, 1, 1);
        world.WorldGrid.instance.Register(3, 12, 10, 1, 1);
        Assert.Equal(Color.white, mask.GetPixel(21, 31));
        Assert.Equal(Color.black, mask.GetPixel(22, 31));
        // The buildings at x 10 and 12 leave a one-cell gap at x 11, which the mask fills.
        // Unregistering the one at 12 reopens it.
        Assert.Equal(Color.white, mask.GetPixel(11, 10));
        world.WorldGrid.instance.Unregister(3, 12, 10, 1, 1);
        Assert.Equal(Color.black, mask.GetPixel(11, 10));
    }
}

public class GpuTests : ComponentTest
{
    [Fact]
    public void ParticlesAreQuadsAroundTheEmitterThatRetireAfterTheirLifeAndThenTheEmitterGoes()
    {
        GameObject emitter = new GameObject("Sparks");
        emitter.transform.position = new Vector3(5f, 1f, 5f);
        GPUParticleSystem particles = emitter.AddComponent<GPUParticleSystem>();
        particles.Rate = 2f;
        particles.EmitTime = 0.05f;
        particles.MinLifeTime = particles.MaxLifeTime = 0.5f;
        Frames(1);

        Mesh mesh = Graphics.Drawn.Single().mesh;
        // A pool of 32 particles at four vertices each. Unused slots stay at zero, which is how
        // live particles are counted below.
        Assert.Equal(32 * 4, mesh.vertexCount);
        // Two particles this frame, from the pool's last slots: unit quads around the emitter.
        Assert.Equal(new[] { new Vector3(6f, 1f, 6f), new Vector3(6f, 1f, 4f), new Vector3(4f, 1f, 6f), new Vector3(4f, 1f, 4f) }, mesh.vertices.Skip(124));
        // The last slot's uv2.y equals the 0.5 s lifetime set above.
        Assert.Equal(0.5f, mesh.uv2[124].y);
        // Eight non-zero vertices are the two particles emitted this frame.
        Assert.Equal(8, mesh.vertices.Count(v => v != Vector3.zero));

        Frames(10);
        // Sixteen non-zero vertices are four particles. None are added once the 0.05 s of emission
        // is over.
        Assert.Equal(16, Graphics.Drawn.Single().mesh.vertices.Count(v => v != Vector3.zero));
        // Emission ended after 0.05 s; once the last particle has retired the emitter goes.
        Frames(10);
        Assert.Empty(Graphics.Drawn);
        // After 21 frames, 0.7 s, which is past the 0.5 s life, the emitter is destroyed. Unity's
        // overloaded == makes a destroyed object compare equal to null.
        Assert.True(emitter == null);
    }

    [Fact]
    public void TheManagerDrawsEachSkinAsOneMeshPerMaterialAtItsObject()
    {
        GPUSkinManager.Initialize();
        // A rig's prefab: the skin on its root, two parts in one material.
        GameObject rig = new GameObject("Rig");
        rig.AddComponent<GPUSkin>();
        Material paint = new Material(Shader.Find("Skin")) { name = "Paint" };
        foreach (string part in new[] { "Body", "Arm" })
        {
            GameObject child = new GameObject(part);
            child.transform.SetParent(rig.transform, false);
            child.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[3], triangles = new[] { 0, 1, 2 } };
            child.AddComponent<MeshRenderer>().sharedMaterial = paint;
        }
        rig.SendMessage("SetTemplateName", "Rig");
        rig.transform.position = new Vector3(3f, 0f, 7f);
        // Made during a frame, the skin is seen before its own Start has run.
        GPUSkinManager.LateUpdate();
        // Each frame is followed by the manager's LateUpdate, called by hand here.
        for (int i = 0; i < 2; i++)
        {
            Frames(1);
            GPUSkinManager.LateUpdate();
        }

        var drawn = Graphics.Drawn.Single();
        // Both parts share the Paint material, so they are merged into one mesh named after the
        // template and the material.
        Assert.Equal("Rig.Paint", drawn.mesh.name);
        // uv2.x numbers the parts in order: the body's three vertices get 0, the arm's three get
        // 1.
        Assert.Equal(new[] { 0f, 0f, 0f, 1f, 1f, 1f }, drawn.mesh.uv2.Select(uv => uv.x));
        Assert.Equal(new Vector3(3f, 0f, 7f), drawn.matrix.MultiplyPoint(Vector3.zero));
        // The children's own renderers are switched off, so only the merged mesh draws.
        Assert.All(rig.GetComponentsInChildren<MeshRenderer>(), r => Assert.False(r.enabled));
    }
}

public class FadeTests : ComponentTest
{
    [Fact]
    public void TheFullScreenFadeClearsAfterItsDelayOneSixtiethOfASecondEachFrame()
    {
        float reported = -1f;
        rendering.FadeDispatcher.Instance.OnFade = (alpha, contextChange) => reported = alpha;
        EngineLoop.NotInScenes.Add("FullScreenFade");
        // As the world does when it has loaded.
        rendering.FullScreenFade.FadeIn(0.4f, 0.2f, true);
        Frames(1);
        Assert.Equal(1f, GUI.Drawn.Single().color.a);
        // The delay runs out on the 6th frame; each frame after it takes 1/60 s off the 0.4 s.
        Frames(12);
        // After 13 frames, 0.75 is 1 − (6/60)/0.4, six steps taken. The dispatcher's 1 − 5/24 is 1
        // − (5/60)/0.4, the value one step earlier.
        Assert.Equal(0.75f, GUI.Drawn.Single().color.a, 3);
        Assert.Equal(1f - 5f / 24f, reported, 3);
        // Twenty more frames take the steps past the 24 (0.4 × 60) that bring the fade to zero.
        Frames(20);
        Assert.False(rendering.FullScreenFade.ActivelyFading());
        // The dispatcher instance is shared, so its handler is cleared for the tests after this
        // one.
        rendering.FadeDispatcher.Instance.OnFade = null;
    }

    [Fact]
    public void FadeColorTintsTheIconsAndAKilledUnitsGreyGoesBackToWhite()
    {
        GameObject unit = new GameObject("Unit");
        Renderer icon = Part(unit, "icon", Color.white), hull = Part(unit, "Hull", Color.white);
        rendering.FadeColor fade = unit.AddComponent<rendering.FadeColor>();
        fade.fade(1f, Color.white, rendering.FadeColor.DISABLED_COLOR);
        Frames(15);
        // Fifteen frames are half of the one-second fade, so red is halfway from 1 to 0.2, giving
        // 0.6. Only the renderer named icon is tinted, and the hull stays white.
        Assert.Equal(0.6f, icon.material.color.r, 2);
        Assert.Equal(Color.white, hull.material.color);
        Frames(16);
        Assert.Equal(0.2f, icon.material.color.g, 3);
        // After 31 frames, past one second, the fade has reached its colour and the component
        // turns itself off.
        Assert.False(fade.enabled);
        unit.SendMessage("Killed");
        Frames(16);
        // Killed sends the icon back to white over the next frames.
        Assert.Equal(Color.white, icon.material.color);
    }

    [Fact]
    public void AFadeBehaviourLerpsItsRenderersToTheirColourAndHidesItsObjectAtZero()
    {
        GameObject matte = new GameObject("Matte");
        Renderer r = Part(matte, "Quad", new Color(1f, 0.5f, 0.25f, 1f));
        FadeBehaviour fade = Place<FadeBehaviour>(matte, f => { f.Type = FadeBehaviour.FadeType.Alpha; f.Speed = 3f; });
        fade.SetValue(0f);
        // A value of 0 deactivates the object, and FadeIn has to bring it back.
        Assert.False(matte.activeSelf);
        fade.FadeIn();
        Frames(5);
        // Speed 3 per second over 5 frames (1/6 s) gives alpha 0.5. The other channels keep the
        // part's own colour.
        Assert.Equal(0.5f, r.material.color.a, 3);
        Assert.Equal(0.25f, r.material.color.b);
        Frames(5);
        // Ten frames in all, 3 × 10/30, reach full alpha.
        Assert.Equal(new Color(1f, 0.5f, 0.25f, 1f), r.material.color);
        fade.FadeOut();
        // Fading out for the same 10 frames reaches 0, which hides the object again.
        Frames(10);
        Assert.False(matte.activeSelf);
    }

    [Fact]
    public void AResourceMarkerTurnsToFaceTheCamera()
    {
        Bundles("misc");
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        GameObject building = new GameObject("Mint");
        new world.ui.ResourceIcon(new[] { 0, 100, 0 }, building, 1.5f, null);
        Frames(1);
        // The icon's marker is the building's first child. Its rotation is recomputed each frame
        // to look at the camera, so moving the camera turns it.
        Transform marker = building.transform.GetChild(0);
        Assert.Equal(Quaternion.LookRotation(camera.transform.position - marker.position), marker.rotation);
        camera.transform.position = new Vector3(10f, 0f, 0f);
        Frames(1);
        Assert.Equal(Quaternion.LookRotation(camera.transform.position - marker.position), marker.rotation);
    }

    [Fact]
    public void CinematicBordersSlideInHidingTheHudAndSlideOutShowingItAgain()
    {
        settings.ClientSettings.Init(Json("{'clientSettings': {'CinematicBorderPercent': 0.12, 'CinematicBorderTimeout': 0.5, 'CinematicBorderWideScreenMultiplier': 0.8, 'WideScreenAspect': 1.7}}"));
        bool hud = true;
        UI.UIDispatcher.Instance.OnHideHud = () => hud = false;
        UI.UIDispatcher.Instance.OnShowHud = () => hud = true;
        new tutorial.CinematicBorders(Json("{'Open': true}")).init();
        // The screen is 1280×720, an aspect of about 1.78, above WideScreenAspect 1.7. The bars
        // are therefore 720 × 0.12 × 0.8 = 69.12 high, at the top and bottom.
        Frames(2);
        // A wide screen: the bars take 12% x 0.8 of its height.
        Rect[] bars = GUI.Drawn.Select(d => d.rect).ToArray();
        Assert.Equal(new Rect(0f, 0f, 1280f, 69.12f), bars[0]);
        Assert.Equal(720f - 69.12f, bars[1].y, 3);
        Assert.False(hud);

        new tutorial.CinematicBorders(Json("{'Open': false}")).init();
        Frames(8);
        // Closing slides the bars out over the 0.5 s timeout. After 8 frames the top bar is 8/30 ÷
        // 0.5 of the way up, above the screen edge.
        Assert.Equal(-69.12f * (1f - (0.5f - 8f / 30f) / 0.5f), GUI.Drawn[0].rect.y, 2);
        Frames(9);
        // Seventeen frames (0.57 s) outlast the 0.5 s slide, so the bars are gone and the HUD is
        // shown again.
        Assert.Empty(GUI.Drawn);
        Assert.True(hud);
        // The HUD handlers are static on the dispatcher instance, so they are cleared.
        UI.UIDispatcher.Instance.OnHideHud = UI.UIDispatcher.Instance.OnShowHud = null;
    }

    [Fact]
    public void TheBlurredBackdropFadesInOverAPausedSceneAndDisposingResumesIt()
    {
        GameObject root = new GameObject("UI Root", typeof(UIRoot));
        new GameObject("Camera", typeof(Camera)).transform.SetParent(root.transform, false);
        new GameObject("HUD").transform.SetParent(root.transform, false);
        utils.NGUIUtils.SceneInit();
        Camera main = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>();

        // As the survey opens over the world.
        GameObject backdrop = UI.BlurredBackBufferDeferred.Create();
        backdrop.GetComponent<UI.BlurredBackBufferDeferred>().AddCamera(Camera.main);
        backdrop.GetComponent<UI.BlurredBackBufferDeferred>().AddCamera(utils.NGUIUtils.UiCam);
        Frames(3);
        UITexture texture = backdrop.GetComponent<UITexture>();
        Assert.True(texture.enabled);
        Assert.Equal(new[] { 128, 64 }, new[] { texture.mainTexture.width, texture.mainTexture.height });
        // The backdrop leaves only the main and UI cameras in the scene. While it is open,
        // BuildGrid.DISABLED holds.
        Assert.Equal(2, Object.FindObjectsOfType<Camera>().Length);
        Assert.True(BuildGrid.DISABLED);
        Frames(8);
        Assert.Equal(1f, texture.alpha);
        // Once the backdrop is fully faded in, the main camera renders no layers, so the world
        // behind it is paused.
        Assert.Equal(0, main.cullingMask);

        UI.BlurredBackBufferDeferred.Dispose(backdrop);
        Frames(1);
        // Dispose restores the main camera's culling mask to -1, every layer, and re-enables the
        // build grid.
        Assert.Equal(-1, main.cullingMask);
        Assert.False(BuildGrid.DISABLED);
        Assert.True(backdrop == null);
    }
}

public class StructureTests : ComponentTest
{
    // A building of the base as its prefab and the world make it: its template's name given by
    // message, held by the object manager.
    static GameObject Building(string template, Vector3 position)
    {
        GameObject go = new GameObject(template);
        go.AddComponent<StoredDataModule>();
        go.SendMessage("SetTemplateName", template);
        go.transform.position = position;
        // Registering with the object manager lets BuildGrid find this building when it computes
        // shadows.
        Engine.ObjectManager.instance.registerPlayerUnit(go);
        return go;
    }

    static void Templates()
    {
        Dictionary<string, object> config = Json("{'weapons': {'gun': {'MaxRange': 10.0}}, 'objects': {"
            + "'turret': {'Weapon': 'gun', 'NeedsLOS': true, 'Size': 1.0},"
            + "'hq': {'Size': 4.0, 'CollectionMultiplier': [1.0, 1.5, 2.0]}}}");
        combat.WeaponTemplate.Init(config);
        settings.ObjectTemplate.Init(config);
    }

    [Fact]
    public void TheBuildGridShowsThePlacementAndTheShadowsThatBuildingsCastInATurretsRange()
    {
        Templates();
        // Clears units registered by earlier tests, so only the two buildings made below cast
        // shadows.
        Engine.ObjectManager.instance.deinit();
        world.WorldDispatcher.Init();
        world.BeamManager.Init();
        world.WallManager.Init(world.UserSerialization.ELocation.Home);
        GameObject turret = Building("turret", new Vector3(10f, 0f, 10f));
        Building("hq", new Vector3(14f, 0f, 10f));
        new GameObject("Main Camera", typeof(Camera)).AddComponent<BuildGrid>();
        // The turret is picked up to be placed again where it stands.
        BuildGrid.Id = turret.GetInstanceID();
        BuildGrid.SetWeapon(settings.ObjectTemplate.Templates["turret"].Weapon, turret);
        BuildGrid.SetPosition(turret.transform.position);
        BuildGrid.InvalidCells.Add(new Vector2(3f, 4f));
        Frames(1);

        // The headquarters casts its shadow out to 1.25 x (range + 1) from the turret.
        Vector3[] shadow = GameObject.Find("LOS Stencil").GetComponent<MeshFilter>().mesh.vertices;
        Assert.Equal(8, shadow.Length);
        // The hq at (14, 10) spans 4 cells, so its near corner relative to the turret at (10, 10)
        // is 4 − 2 in x and −2 in z.
        Assert.Equal(new Vector3(2f, 0f, -2f), shadow[0]);
        // 13.75 is 1.25 × 11, the shadow's outer reach for a range of 10 + 1.
        Assert.Equal(13.75f, shadow[4].magnitude, 3);
        Material range = utils.MaterialCache.getMaterial("Material/LOSDiffuse");
        Assert.Equal(11f, range.GetFloat("_WeaponRange"));
        Assert.Equal(new Vector4(10f, 0f, 10f, 0f), range.GetVector("_CenterPosition"));
        // The grid under the turret in the colour of a valid place, the invalid cell in red.
        Assert.Equal(new Vector3(10f, 0f, 10f), Graphics.Drawn.Single(d => d.material == null).matrix.MultiplyPoint(Vector3.zero));
        Material grid = Resources.Load<Material>("UI/3D/Materials/BuildGrid");
        Assert.Equal(new Color(0.412f, 0.757f, 1f), grid.GetColor("_ColorValid"));
        // The invalid cell (3, 4) is drawn as a square from 2.5 to 3.5 in x and 3.5 to 4.5 in z,
        // at y 0.05, in red.
        Assert.Equal(new[] { new Vector3(2.5f, 0.05f, 3.5f), new Vector3(2.5f, 0.05f, 4.5f), new Vector3(3.5f, 0.05f, 4.5f), new Vector3(3.5f, 0.05f, 3.5f) }, GL.Drawn.Select(v => v.vertex));
        Assert.All(GL.Drawn, v => Assert.Equal(Color.red, v.color));
        BuildGrid.VALID_PLACEMENT = false;
        Frames(1);
        Assert.Equal(new Color(1f, 0.328125f, 0.328125f), grid.GetColor("_ColorValid"));
        BuildGrid.VALID_PLACEMENT = true;
        BuildGrid.InvalidCells.Clear();
        // BuildGrid's state is static, so validity, the invalid cells and the position are put
        // back for the tests that follow.
        BuildGrid.SetPosition(BuildGrid.INVALID);
    }

    [Fact]
    public void AScaffoldUnpacksForItsClipThenShowsItsBotAtWorkAndPacksUpBackwards()
    {
        // The scaffold prefab of a 2x2 building.
        GameObject scaffold = new GameObject("Scaffold");
        GameObject bot = Child(scaffold, "Scaffold3x3_Bot", typeof(Animation)), anim = Child(scaffold, "Scaffold2x2_Anim", typeof(Animation));
        GameObject sparks = Child(scaffold, "Sparks"), main = Child(scaffold, "Scaffold2x2");
        units.ScaffoldingModule module = Place<units.ScaffoldingModule>(scaffold, m => { m.Type = "Scaffold"; m.Size = 2; });
        // After half a second only the unpacking clip's object shows.
        Frames(15);
        Assert.True(anim.activeSelf);
        Assert.False(main.activeSelf || bot.activeSelf || sparks.activeSelf);
        // At 31 frames the unpack has ended: the scaffold, its bot and sparks show, the clip
        // object hides, and the bot's Repair clip plays at half speed.
        Frames(16);
        Assert.True(main.activeSelf && bot.activeSelf && sparks.activeSelf);
        Assert.False(anim.activeSelf);
        Assert.True(bot.GetComponent<Animation>()["Repair"].enabled);
        Assert.Equal(0.5f, bot.GetComponent<Animation>()["Repair"].speed);

        module.PackUp();
        // Packing up plays UnPack backwards at speed −1 on the clip object. After 34 more frames
        // the scaffold is destroyed.
        Assert.Equal(-1f, anim.GetComponent<Animation>()["UnPack"].speed);
        Assert.True(anim.activeSelf);
        Frames(34);
        Assert.True(scaffold == null);
    }

    [Fact]
    public void ARepairDroneFliesAnArcToTheStructureRepairsItAndItsSelectionFadesOut()
    {
        world.WorldDispatcher.Init();
        GameObject structure = new GameObject("turret");
        structure.transform.position = new Vector3(40f, 0f, 0f);
        Renderer hull = Part(Child(structure, "Pristine"), "Hull", Color.white);
        Child(structure, "Destroyed").SetActive(false);
        // The structure starts with both its Pristine and its Destroyed models hidden. The
        // finished repair must show Pristine again.
        structure.transform.Find("Pristine").gameObject.SetActive(false);
        SelectionRenderer selection = Place<SelectionRenderer>(structure, s => s.AllowGhost = true);

        GameObject drone = new GameObject("Drone");
        drone.transform.position = new Vector3(0f, 2f, 0f);
        Part(drone, "Body", Color.white);
        drone.AddComponent<units.BuilderModule>().setRepair(new world.repair.RepairingStructure(structure));
        Frames(1);
        bool busy = false;
        // The dispatcher reports through the ref flag whether a repair is running on the
        // structure.
        world.WorldDispatcher.instance.OnObjectRepairing(structure.GetInstanceID(), ref busy);
        Assert.True(busy);
        GameObject ghost = structure.transform.Find("Ghost").gameObject;
        Assert.True(ghost.activeSelf);

        // Halfway there the drone is at the top of its arc; at the end it hides at the structure.
        Assert.True(RunUntil(() => drone.transform.position.x >= 20f));
        // Precision 0 compares after rounding, so y must lie between 5.5 and 6.5. That is about 4
        // above the drone's start height of 2, at x 20 of 40.
        Assert.Equal(6f, drone.transform.position.y, 0);
        Assert.True(RunUntil(() => !drone.GetComponentInChildren<MeshRenderer>().enabled));
        // At the end the drone sits at the structure's x and z and keeps its start height of 2.
        Assert.True((drone.transform.position - new Vector3(40f, 2f, 0f)).magnitude < 0.001f);
        Assert.True(RunUntil(() => drone == null));
        // Repaired: the structure shows whole, and its selection fades out.
        Assert.True(structure.transform.Find("Pristine").gameObject.activeSelf);
        Assert.Equal("DiffuseSelected", hull.material.shader.name);
        Frames(5);
        // The selection fade is part-way after 5 frames and reaches 0 or below after 10.
        Assert.InRange(hull.material.GetFloat("_Fade"), 0.1f, 0.9f);
        Frames(5);
        Assert.True(hull.material.GetFloat("_Fade") <= 0f);
    }

    [Fact]
    public void APadSetsTheCollectionBonusOfItsBuildingAndItsDeliveryShipTakesOff()
    {
        Templates();
        Bundles("structures_Resource");
        GameObject hq = new GameObject("hq");
        hq.AddComponent<StoredDataModule>().Template = "hq";
        HomePadComponent pad = hq.AddComponent<HomePadComponent>();
        Frames(1);
        // The home pad reads the hq's CollectionMultiplier from its template into the static
        // CurrentBonus.
        Assert.Equal(new[] { 1f, 1.5f, 2f }, HomePadComponent.CurrentBonus);

        GameObject ship = pad.Ship;
        Assert.Same(hq.transform, ship.transform.parent);
        pad.takeoff(2f);
        // The one-second clip is stretched over the two seconds of the take-off.
        Assert.Equal(0.5f, ship.GetComponentInChildren<Animation>()["TakeOff"].speed);
        Frames(59);
        Assert.False(ship == null);
        Frames(2);
        // At 59 frames (1.97 s) the ship is still there. At 61 frames (2.03 s), past the two
        // seconds, it is gone.
        Assert.True(ship == null);

        // An away pad keeps the bonus of the home base, and its ship goes when the pad is destroyed.
        HomePadComponent.CurrentBonus[1] = 1f;
        GameObject enemyHq = new GameObject("hq");
        enemyHq.AddComponent<StoredDataModule>().Template = "hq";
        AwayPadComponent away = enemyHq.AddComponent<AwayPadComponent>();
        ship = away.Ship;
        Frames(1);
        // The value set by hand survives a frame of the away pad, so the away pad does not
        // overwrite the shared bonus.
        Assert.Equal(1f, HomePadComponent.CurrentBonus[1]);
        enemyHq.SendMessage("Killed");
        Frames(1);
        Assert.True(ship == null);
    }

    [Fact]
    public void AThreatMarkerGlowsInWithItsClipAndHidesWhenTurnedOff()
    {
        GameObject marker = new GameObject("Indicator");
        Renderer glow = Part(marker, "Glow", Color.white);
        Animation clip = marker.AddComponent<Animation>();
        IndicatorBehaviour indicator = marker.AddComponent<IndicatorBehaviour>();
        Frames(1);
        // After its first frame the glow renders in queue 3100.
        Assert.Equal(3100, glow.material.renderQueue);
        indicator.Enable();
        Frames(25);
        // Twenty-five frames (0.83 s) take the intensity and the clip to their ends. Disabling
        // takes them back down over the same count and then hides the marker.
        Assert.Equal(1f, glow.material.GetFloat("_Intensity"));
        Assert.Equal(1f, clip["IndicatorThreat"].normalizedTime);
        indicator.Disable();
        Frames(25);
        Assert.Equal(0f, glow.material.GetFloat("_Intensity"));
        Assert.False(marker.activeSelf);
    }
}

public class EffectTests : ComponentTest
{
    static Camera MainCamera(Vector3 position)
    {
        // Tagged MainCamera, so Camera.main finds it.
        GameObject camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.position = position;
        return camera.GetComponent<Camera>();
    }

    [Fact]
    public void ABlinkingRigFadesOutAtItsSourceAndInWhereItLandsThenGetsItsMaterialsBack()
    {
        Engine.audio.AudioManager.Init();
        Engine.ObjectManager.instance.deinit();
        GameObject rig = new GameObject("Rig");
        Renderer hull = Part(rig, "Hull", Color.white);
        Material own = hull.material;
        GameObject weapon = Child(rig, "Weapon_Cannon");
        // StartBlinkFX and EndBlinkFX find the rig by its instance id through the object manager.
        Engine.ObjectManager.instance.registerPlayerUnit(rig);
        int id = rig.GetInstanceID();

        new combat.StartBlinkFX(id, new Vector3(0f, 0f, 10f), 2).execute();
        // The blink hides the weapon child and sets the fade centre on the hull's material.
        Assert.False(weapon.activeSelf);
        Assert.Equal(new Vector4(0f, 2f, 2.5f, 0f), hull.material.GetVector("_Center"));
        Frames(4);
        // The fade rises over 0.25 s. After 4 frames it is (4/30)/0.25 ≈ 0.533, and after 9 frames
        // (0.3 s) it is full.
        Assert.Equal(4f / 30f / 0.25f, hull.material.GetFloat("_Fade"), 3);
        Frames(5);
        Assert.Equal(1f, hull.material.GetFloat("_Fade"));

        rig.transform.position = new Vector3(0f, 0f, 10f);
        new combat.EndBlinkFX(id).execute();
        // At the landing, the centre's z is 7.5, that is 10 − 2.5, mirroring the 2.5 at the
        // source.
        Assert.Equal(new Vector4(0f, 2f, 7.5f, 0f), hull.material.GetVector("_Center"));
        Frames(9);
        Assert.Equal(0f, hull.material.GetFloat("_Fade"));
        Assert.True(weapon.activeSelf);
        Frames(91);
        Assert.Null(rig.GetComponent<BlinkFXBehaviour>());
        // After 100 frames in all, the behaviour has removed itself and handed the hull its own
        // material instance back.
        Assert.Same(own, hull.material);
    }

    [Fact]
    public void TheEmpDropsItsLaserSwellsItsSphereAndFadesOutWhenTold()
    {
        MainCamera(new Vector3(0f, 10f, -10f));
        GameObject emp = new GameObject("DisablePower");
        foreach (string part in new[] { "DisablePowerLaser", "DisablePowerSphere", "DisablePowerShockWave" }) Part(emp, part, Color.white);
        GameObject flare = Child(emp, "Flare");
        Part(flare, "A", Color.white);
        Child(emp, "Radius");
        DisablePowerBehaviour behaviour = Place<DisablePowerBehaviour>(emp, b => b.WeaponRadius = 6f);
        Frames(15);
        Transform laser = emp.transform.Find("DisablePowerLaser");
        Assert.Equal(1.5f, laser.localPosition.y, 1);
        // The radius child is scaled to WeaponRadius 6 on every axis.
        Assert.Equal(Vector3.one * 6f, emp.transform.Find("Radius").localScale);
        Frames(46);
        Assert.Equal(Vector3.zero, laser.localPosition);
        Assert.True(flare.activeSelf);
        Material sphere = emp.transform.Find("DisablePowerSphere").GetComponent<Renderer>().material;
        Assert.Equal(3f, sphere.GetFloat("_Intensity"));
        // The flare faces the camera's offset (0, 10, −10) and is turned 180° about the up axis.
        Assert.Equal(Quaternion.LookRotation(new Vector3(0f, 10f, -10f)) * Quaternion.AngleAxis(180f, Vector3.up), flare.transform.localRotation);

        behaviour.FadeOut();
        Frames(2);
        Assert.False(flare.activeSelf);
        // Two frames after FadeOut, the flare is hidden and the laser's intensity is 0. The sphere
        // reaches 0 after 60 more frames, and 31 after that the object is destroyed.
        Assert.Equal(0f, laser.GetComponent<Renderer>().material.GetFloat("_Intensity"));
        Frames(60);
        Assert.Equal(0f, sphere.GetFloat("_Intensity"));
        Frames(31);
        Assert.True(emp == null);
    }

    [Fact]
    public void AMagneticRiftOpensToItsRadiusAndClosesWhenKilled()
    {
        GameObject rift = new GameObject("MagneticRift");
        GameObject vortex = Part(rift, "Vortex", Color.white).gameObject;
        ParticleSystem waves = Child(rift, "Waves", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        Child(rift, "Center", typeof(ParticleSystem));
        MagneticRiftFXBehaviour fx = rift.AddComponent<MagneticRiftFXBehaviour>();
        fx.Initialize(5f);
        // A radius of 5 gives the vortex a scale of 7 and the waves a start size of 14.5.
        Assert.Equal(Vector3.one * 7f, vortex.transform.localScale);
        Assert.Equal(14.5f, waves.startSize);
        Frames(30);
        // Deployed after half a second, the vortex brightens from black to white over one.
        Assert.Equal(0.5f, vortex.GetComponent<Renderer>().material.color.r, 1);
        fx.OnKilled();
        Frames(1);
        // OnKilled stops the waves' emission within a frame. The rift destroys itself after the
        // further frames below.
        Assert.False(waves.enableEmission);
        Frames(14);
        Assert.Equal(0.5f, vortex.GetComponent<Renderer>().material.color.r, 1);
        Frames(140);
        Assert.True(rift == null);
    }

    [Fact]
    public void ArtilleryHitsLandAroundItsCentreAndGoBackToThePool()
    {
        // The process manager and the object pool are set up so the hits can be taken from and
        // returned to the pool.
        Engine.ProcessManager.Init(data => { });
        utils.ObjectPool.Init();
        GameObject hitTemplate = Resources.Load<GameObject>("fx/Hit");
        Part(hitTemplate, "Flash", Color.white);
        GameObject strike = new GameObject("Artillery");
        strike.transform.position = new Vector3(20f, 0f, 20f);
        // DeathDelay 1 s. The 14 frames above (0.47 s) are enough for every hit to be placed.
        Place<ArtilleryHitBehaviour>(strike, a => { a.HitFXTemplate = hitTemplate; a.NumHits = 2; a.DeathDelay = 1f; });
        Frames(14);
        // NumHits 2 fires three hits, each a quarter to the whole radius from the centre.
        GameObject[] hits = Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Hit(Clone)").ToArray();
        Assert.Equal(3, hits.Length);
        Assert.All(hits, h => Assert.InRange((h.transform.position - strike.transform.position).magnitude, 1.25f, 5f));
        Assert.All(hits, h => Assert.Equal(3f, h.GetComponentInChildren<Renderer>().material.GetFloat("_LUTIndex")));
        Frames(35);
        Assert.True(strike == null);
        // Each hit is destroyed or, more likely, inactive in the pool. Either way none is left
        // showing.
        Assert.All(hits, h => Assert.False(h != null && h.activeSelf));
    }

    [Fact]
    public void ADashHitFadesItsModelAndGoesAfterItsLife()
    {
        GameObject hit = new GameObject("DashHit");
        Renderer model = Part(hit, "Model", Color.white);
        Place<DashHitFXBehaviour>(hit, d => d.LifeTime = 1f);
        Frames(10);
        // Each frame takes a fixed step of 0.02 s off its life.
        Assert.Equal(0.2f, model.material.GetFloat("_Fade"), 3);
        Frames(22);
        Assert.True(hit == null);
    }

    [Fact]
    public void ABeamGrowsToItsLengthInItsColoursAndEndsAfterItsShot()
    {
        GameObject beam = new GameObject("Beam");
        Part(beam, "MuzzleFlash", Color.white).gameObject.AddComponent<ParticleSystem>();
        Renderer additive = Part(beam, "Additive", Color.white);
        Place<BeamBehaviour>(beam, b => { b.BeamLength = 40f; b.StartVariation = 0f; b.GrowTime = 0.4f; b.ShotTime = 1f; b.LUTIndex = 4; });
        Frames(1);
        // After the first frame the beam has no length yet.
        Assert.Equal(0f, beam.transform.localScale.z);
        // LUTIndex 4 is copied to the Additive part's material.
        Assert.Equal(4f, additive.material.GetFloat("_LUTIndex"));
        Frames(6);
        Assert.Equal(0.5f, beam.transform.localScale.x, 3);
        Assert.Equal(1f, beam.transform.localScale.z, 3);
        Frames(8);
        // At 15 frames (0.5 s) the scale has settled at (1, 1, 2). The beam is gone by 32 frames,
        // after its one-second shot.
        Assert.Equal(new Vector3(1f, 1f, 2f), beam.transform.localScale);
        Frames(17);
        Assert.True(beam == null);
    }

    [Fact]
    public void ATurretsBeamLinksToTheReflectorAheadAndTheReflectorShowsItsLinkRing()
    {
        Dictionary<string, object> config = Json("{'weapons': {'beam': {'MaxRange': 10.0}}, 'objects': {'emitter': {'Weapon': 'beam'}, 'reflector': {'Weapon': 'beam'}}}");
        combat.WeaponTemplate.Init(config);
        settings.ObjectTemplate.Init(config);
        world.WorldDispatcher.Init();
        world.BeamManager.Init();
        // Clears earlier registrations, so the turret finds only the reflector made here.
        Engine.ObjectManager.instance.deinit();
        GameObject source = new GameObject("emitter"), reflector = new GameObject("reflector");
        reflector.transform.position = new Vector3(0f, 0f, 6f);
        foreach (GameObject go in new[] { source, reflector })
        {
            go.AddComponent<StoredDataModule>();
            Engine.ObjectManager.instance.registerPlayerUnit(go);
        }
        source.AddComponent<units.BeamSource>();
        reflector.AddComponent<units.BeamReflectorDecal>();
        source.SendMessage("SetTemplateName", "emitter");
        reflector.SendMessage("SetTemplateName", "reflector");
        Frames(32);

        Assert.Equal(reflector.GetInstanceID(), world.BeamManager.Instance.getLink(source.GetInstanceID()));
        // The reflector is 6 ahead of the source, so the beam's range becomes that distance and
        // not the weapon's MaxRange of 10.
        Assert.Equal(6f, world.BeamManager.getRange(source.GetInstanceID()));
        reflector.SendMessage("ShowDecal", true);
        GameObject[] rings = reflector.GetComponentsInChildren<MeshFilter>(true).Select(f => f.gameObject).ToArray();
        // The reflector's link decal is two ring meshes. ShowDecal shows both, and SetDecalColor
        // paints both.
        Assert.Equal(2, rings.Length);
        Assert.All(rings, r => Assert.True(r.activeSelf));
        reflector.SendMessage("SetDecalColor", Color.red);
        Assert.All(rings, r => Assert.Equal(Color.red, r.GetComponent<Renderer>().material.color));
    }
}

public class ScreenTests : ComponentTest
{
    [Fact]
    public void TheMechPurchaseFadesInAndATapSlidesTheMechOutAndFadesItsGlow()
    {
        GameObject purchase = new GameObject("MechPurchase");
        Child(purchase, "BackgroundMatte", typeof(TweenAlpha));
        Child(purchase, "Label", typeof(TweenAlpha));
        Child(purchase, "BackgroundLines", typeof(TweenColor));
        Child(purchase, "Vignette", typeof(TweenColor));
        Transform mech = Child(purchase, "MechTemplateAnchor", typeof(TweenPosition)).transform;
        Child(purchase, "TopMatte", typeof(TweenHeight));
        Child(purchase, "BottomMatte", typeof(TweenHeight));
        GameObject tap = Child(purchase, "TapToContinueLabel");
        GameObject fx = Child(purchase, "FX");
        Renderer glow = Part(fx, "Glow", Color.white);
        Part(fx, "Smoke", Color.white);
        Child(fx, "Embers", typeof(ParticleSystem));
        Camera foreground = new GameObject("UICamera Foreground", typeof(Camera)).GetComponent<Camera>();
        bool complete = false;
        purchase.AddComponent<MechPurchaseBehaviour>().OnComplete = () => complete = true;
        Frames(1);
        Assert.False(tap.activeSelf);
        // The foreground camera's FlareLayer is found by type name and enabled while the screen
        // shows.
        Assert.True(((Behaviour)foreground.GetComponent("FlareLayer")).enabled);
        Frames(61);
        // After 62 frames (about 2.07 s) the tap prompt appears.
        Assert.True(tap.activeSelf);

        Input.SetPointer(new Vector3(640f, 360f, 0f), true);
        Frames(1);
        // Pointer down and then up at the screen's centre, on two frames, counts as a tap.
        Input.SetPointer(new Vector3(640f, 360f, 0f), false);
        Frames(1);
        Assert.False(tap.activeSelf);
        Frames(31);
        // Thirty-one frames after the tap, the mech has slid to (1200, 0, −241), the glow is clear
        // and FlareLayer is off again.
        Assert.Equal(new Vector3(1200f, 0f, -241f), mech.localPosition);
        Assert.Equal(Color.clear, glow.material.color);
        Assert.False(((Behaviour)foreground.GetComponent("FlareLayer")).enabled);
        // Gone once the embers' particles have lived out their time.
        Frames(150);
        Assert.True(purchase == null && complete);
    }

    [Fact]
    public void TheIntroShowsEachCaptionForSevenSecondsAndSetsTheTitlesCinematicTime()
    {
        // The cached file's key joins the system language and the manifest revision, so
        // Localizer.init loads these two captions without a download.
        utils.StringCache.Set(Localizer.systemLanguage + "." + utils.ManifestManager.revision + ".json.gz", "{\"intro\": {\"overlay0\": \"Year 2207.\", \"overlay1\": \"The colonies fell.\"}}");
        Localizer.OnComplete = () => { };
        Localizer.init();
        GameObject root = new GameObject("UI Root", typeof(UIRoot));
        new GameObject("Camera", typeof(Camera)).transform.SetParent(root.transform, false);
        utils.NGUIUtils.SceneInit();
        GameObject intro = new GameObject("Intro", typeof(UIPanel));
        UILabel caption = Child(intro, "Label", typeof(UILabel)).GetComponent<UILabel>();
        GameObject skip = Child(intro, "SkipLabel", typeof(UILabel));
        skip.SetActive(false);
        intro.AddComponent<IntroUIController>();
        Frames(1);
        // The intro sets a 16 s cinematic, of which the first 10 s cannot be skipped.
        Assert.Equal(16f, TitleInstance.CinematicTimeout);
        Assert.Equal(10f, TitleInstance.RemainUnSkipCinematicTime);

        Frames(120);
        Assert.Equal("Year 2207.", caption.text);
        Assert.Equal(1f, caption.alpha);
        Frames(181);
        // 302 frames are about 10.07 s, just past the 10 unskippable seconds, so the skip label
        // shows.
        Assert.True(skip.activeSelf);
        // The last caption is shown in full before the title's 16 s run out.
        Frames(120);
        // At 422 frames (about 14.07 s) the second caption is fully shown, before the 16 s end.
        Assert.Equal("The colonies fell.", caption.text);
        Assert.Equal(1f, caption.alpha);
        Localizer.destroy();
    }

    [Fact]
    public void TheCameraCirclesItsPointAtItsDistanceLookingAtItsTarget()
    {
        GameObject camera = new GameObject("Camera");
        CameraMoveSin move = camera.AddComponent<CameraMoveSin>();
        move.Speed = 90f;
        move.Distance = 2f;
        move.InitialPos = new Vector3(0f, 5f, -10f);
        move.InitialTargetPos = Vector3.zero;
        Frames(15);
        // After 15 frames the camera is still exactly Distance 2 from InitialPos, so it moves on a
        // circle around that point.
        Assert.Equal(2f, (camera.transform.position - move.InitialPos).magnitude, 3);
        Assert.True(Vector3.Dot(camera.transform.forward, (Vector3.zero - camera.transform.position).normalized) > 0.9999f);
    }

    [Fact]
    public void RandomTextFillsItsLabelInItsPatternAndChangesWithTime()
    {
        UILabel label = new GameObject("Readout", typeof(UILabel)).GetComponent<UILabel>();
        Place<NGUIRandomTextGenerator>(new GameObject("Generator"), g =>
        {
            g.LabelRef = label; g.NumLines = 2; g.NumLineChars = 8; g.NumericOnly = true;
            g.RepeatPattern = "."; g.RepeatNthChar = 4; g.Animate = true; g.UpdateThreshold = 0.5f;
        });
        Frames(1);
        // Each line is 8 digits with a "." after every 4th character, giving 10 characters such as
        // 1.2345.678. The two lines are joined by a newline.
        Assert.Matches(@"^(\d\.\d{4}\.\d{3}\n)\d\.\d{4}\.\d{3}$", label.text);
        string first = label.text;
        Frames(16);
        // Sixteen frames (0.53 s) pass the 0.5 s UpdateThreshold, so the text is regenerated.
        Assert.NotEqual(first, label.text);
    }
}

public class MetaMapTests : ComponentTest
{
    public MetaMapTests()
    {
        // Each test gets a fresh dispatcher and a MetaCamera for the components to find.
        metaMap.MetaMapDispatcher.Instance = new metaMap.MetaMapDispatcher();
        new GameObject("MetaCamera", typeof(Camera)).AddComponent<metaMap.MetaCamera>();
    }

    [Fact]
    public void AFleetsTrajectoryArcsBetweenItsSectorsAndItsIndicatorIsWhereTheServerTimePutsIt()
    {
        settings.MetaMap.Init(Json("{'metaMap': {'Sectors': {'0': {'Position': [0, 0]}, '1': {'Position': [20, 10]}}, 'AttackCostByRank': []}}"));
        long now = utils.TimeUtils.getServerTimeMilliseconds() / 1000;
        // The flight started 500 s ago and ends in 500 s, so the fleet is exactly halfway.
        GameObject spline = utils.GameUtils.addTrajectory(0, 1, now - 500, now + 500, "Meta2/Prefabs/TrajectoryEnemy3D", "Meta2/Prefabs/IndictatorTriangle");
        Frames(1);

        GameObject trajectory = Object.FindObjectsOfType<MeshFilter>().Single(f => f.name.StartsWith("Trajectory(")).gameObject;
        Assert.True(trajectory.GetComponent<MeshFilter>().mesh.vertexCount > 3);
        // Halfway along, the fleet is at the top of its arch over the planet.
        Transform indicator = trajectory.transform.GetChild(1);
        Assert.Equal(1.125f, indicator.position.magnitude, 2);
        Assert.Equal(Vector3.one * 0.05f, indicator.localScale);
        // Of its three detail windows along the way, two show, around where the fleet is.
        FadeBehaviour[] windows = spline.GetComponentsInChildren<FadeBehaviour>(true);
        Assert.Equal(3, windows.Length);
        Assert.Equal(2, windows.Count(w => w.gameObject.activeSelf));

        // Zoomed in to a sector, the indicator fades out and the 3D fleet shows.
        metaMap.MetaMapDispatcher.Instance.OnZoneToSector();
        Frames(31);
        Assert.False(indicator.gameObject.activeSelf);
        // Thirty-one frames after zooming in, the 2D indicator has faded out and the first child,
        // the 3D fleet, shows.
        Assert.True(trajectory.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void ADetailMarkerFadesItsLabelsWithDistanceAndReadsItsFeed()
    {
        GameObject marker = new GameObject("Marker");
        marker.transform.position = new Vector3(0f, 0f, -1f);
        Renderer body = Part(marker, "Body", Color.white);
        GameObject feed = new GameObject("Feed");
        feed.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        DetailMarkerTextBoxBehaviour box = Place<DetailMarkerTextBoxBehaviour>(marker, m => { m.HeaderText = "SECTOR 7"; m.LabelType = DetailMarkerBehaviour.ELabelType.RotationY; });
        box.RegisterTransformForLabel(feed.transform);
        Frames(1);
        UILabel[] labels = Object.FindObjectsOfType<UILabel>();
        Assert.Contains(labels, l => l.text == "SECTOR 7");
        // RotationY reads the feed's localRotation.y. Euler(0, 90, 0) gives a quaternion y of sin
        // 45°, about 0.7071, shown as text.
        Assert.Contains(labels, l => l.text == feed.transform.localRotation.y.ToString());
        Assert.Equal(Quaternion.LookRotation(-metaMap.MetaCamera.Instance.Camera.transform.forward), marker.transform.rotation);

        box.SetFade(0.875f);
        // A fade of 0.875 sets every label's alpha to 0.5, and 0.7 hides the labels.
        Assert.All(labels, l => Assert.Equal(0.5f, l.alpha));
        box.SetFade(0.7f);
        Assert.All(labels, l => Assert.False(l.gameObject.activeSelf));
    }

    [Fact]
    public void TheSectorTimerFillsItsRingsAndTurnsItsHands()
    {
        Bundles();
        GameObject sector = new GameObject("Sector");
        MetaMapSectorTimer timer = MetaMapSectorTimer.Create(sector);
        timer.NormalizedTime = 0.25f;
        Frames(1);
        Transform clock = timer.transform;
        // A quarter of the large ring, and the millionth that each frame adds: seven segments of its 24.
        Mesh large = clock.Find("LargeTimerMesh").GetComponent<MeshFilter>().mesh;
        // A quarter of 24 segments is 6. The small extra each frame adds makes 7, and 7 segments
        // need 8 vertex pairs, so 16 vertices.
        Assert.Equal(16, large.vertexCount);
        Assert.Equal(0.9f, clock.Find("LargeTimerMesh").GetComponent<Renderer>().material.color.g, 4);
        Assert.Equal(0.6f, clock.Find("MediumTimerMesh").GetComponent<Renderer>().material.color.g, 4);
        // A quarter of a turn is 90° about the forward axis.
        Assert.Equal(Quaternion.AngleAxis(90f, Vector3.forward).eulerAngles.z, clock.Find("LargeHand").localRotation.eulerAngles.z, 1);
        timer.Paused = true;
        Frames(1);
        // Paused, both rings are built whole. Fifty vertices are the 25 pairs of 24 segments.
        Assert.Equal(50, large.vertexCount);
        Assert.Equal(50, clock.Find("MediumTimerMesh").GetComponent<MeshFilter>().mesh.vertexCount);
    }

    [Fact]
    public void AProgressBarShowsItsPercentAndFades()
    {
        GameObject bar = new GameObject("Progress");
        Renderer fill = Part(bar, "ProgressBar", new Color(0f, 1f, 0f, 1f));
        UILabel label = Child(bar, "LabelProgress", typeof(UILabel)).GetComponent<UILabel>();
        UIPanel panel = Child(bar, "Panel", typeof(UIPanel)).GetComponent<UIPanel>();
        MetaMapProgressBarBehaviour progress = bar.AddComponent<MetaMapProgressBarBehaviour>();
        Frames(1);
        progress.SetProgress(0.999f);
        // 0.999 shows as 99%, so the percentage is cut down rather than rounded.
        Assert.Equal("99%", label.text);
        Assert.Equal(0.999f * 1.1f, fill.material.GetFloat("_Fade"), 4);
        progress.SetFade(0.5f);
        // SetFade multiplies every channel by the fade: (0, 1, 0, 1) × 0.5 gives (0, 0.5, 0, 0.5).
        // The panel's alpha follows.
        Assert.Equal(new Color(0f, 0.5f, 0f, 0.5f), fill.material.color);
        Assert.Equal(0.5f, panel.alpha);
    }

    [Fact]
    public void TheNavigationOverlayTurnsItsPlanetAndReadsOutCoordinatesAndAltitude()
    {
        GameObject uiRoot = new GameObject("UI Root", typeof(UIRoot));
        GameObject overlay = Child(uiRoot, "NavigationOverlay", typeof(TweenAlpha), typeof(UIPanel));
        UISprite screen = Child(uiRoot, "NavigationScreen", typeof(UISprite)).GetComponent<UISprite>();
        UILabel coord = Child(overlay, "LabelCoordinate", typeof(UILabel)).GetComponent<UILabel>();
        UILabel zoom = Child(overlay, "LabelZoom", typeof(UILabel)).GetComponent<UILabel>();
        GameObject navigation = new GameObject("Navigation");
        GameObject planet = Child(navigation, "NavigationPlanet");
        new GameObject("NavigationRoot");
        navigation.AddComponent<MetamapNavigationBehaviour>();
        // Two frames let the navigation behaviour find the overlay, labels and planet by name.
        Frames(2);

        metaMap.MetaCamera camera = metaMap.MetaCamera.Instance;
        camera.CurrentThetaAngle = 30f;
        camera.CurrentPhiAngle = 20f;
        camera.CurrentZoom = 67.5f;
        metaMap.MetaMapDispatcher.Instance.OnPan();
        metaMap.MetaMapDispatcher.Instance.OnZoom();
        // A theta of 30° reads as 180 − 30 = 150°E, and a phi of 20° as 20°S.
        Assert.Equal("150\u00b000'E\n20\u00b000'S", coord.text);
        // Half zoom is 5050 km, and a little more or less that the angles add (sin 30 + cos 20, in radians, / 4).
        Assert.StartsWith("5049.9 ", zoom.text);
        Assert.Equal(145, screen.height);
        Assert.Equal(Quaternion.AngleAxis(20f, Vector3.right) * Quaternion.AngleAxis(30f, Vector3.down) * Quaternion.AngleAxis(90f, Vector3.right), planet.transform.rotation);

        UI.UIDispatcher.Instance.showHud(false);
        // Hiding the HUD through the dispatcher hides the overlay, and showing it brings the
        // overlay back.
        Assert.False(overlay.activeSelf);
        UI.UIDispatcher.Instance.showHud(true);
        Assert.True(overlay.activeSelf);
        Object.Destroy(navigation);
        // The navigation object is destroyed and a frame is run, so it has gone before the next
        // test starts.
        Frames(1);
    }
}
