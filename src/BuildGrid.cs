using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;
using settings;
using world;

public class BuildGrid : MonoBehaviour
{
    #region Renderer
    const float FADE_TIME = 0.15f;
    #endregion

    #region public members
    public static Vector3 INVALID = Vector3.one * -999;

    public static bool SHOW_BUILD_CELLS = false;
    public static bool DISABLED = false;
    public static bool SHOW_TEXTURE = false;
    public static bool RENDER_MASK = true;
    public static bool SOLID_COLOR = false;
    public static bool VALID_PLACEMENT = true;
    public static bool ACTIVE_ROTATION = false;
    public static bool HIDE_GRID = false;
    static bool LOS_ACTIVE = false;
    static bool TUTORIAL = false;
    static Color VALID_COLOR = new Color(0.412f, 0.757f, 1);
    static Color INVALID_COLOR = new Color(1, 0.328125f, 0.328125f);
    public static int Id = -1;
    public static float Radius = 1;
    public static List<Vector2> InvalidCells = new List<Vector2>();
    #endregion

    #region private members
    static combat.WeaponTemplate Weapon = null;
    static Vector3 Position = INVALID;
    Material m_material;
    Material m_buildGridMaterial;
    const int LOS_TEXTURE_SIZE = 512;
    const int GRID_QUAD_SIZE = 10;
    static float m_losRadius;
    static float m_previousRotation;
    static bool m_bDirtyLos = true;
    static Plane m_plane = new Plane();
    static Mesh m_buildGridMesh;
    #endregion

    // LOS geom
    static GameObject m_losStencilMesh;
    static GameObject m_losDiffuseMesh;
    static Material m_losDiffuseMaterial;

    #region methods
    public static void SetTutorialData(combat.WeaponTemplate weaponTemplate, GameObject obj)
    {
        if (obj != null)
        {
            LOS_ACTIVE = true;
            ACTIVE_ROTATION = true;
            Id = obj.GetInstanceID();
            TUTORIAL = true;
            SetWeapon(weaponTemplate, obj);
            updateMaxRange();
            Position = obj.transform.position;
        }
        else
        {
            Id = -1;
            Position = INVALID;
            TUTORIAL = false;
        }
        m_bDirtyLos = true;
    }
    static void updateMaxRange()
    {
        float tempRange = world.BeamManager.getRange(Id);
        if (tempRange > 0)
        {
            m_losRadius = tempRange;
        }
        else
        {
            m_losRadius = Weapon.MaxRange;
        }
    }
    public static void SetPosition(Vector3 pos)
    {
		#if DEBUG && !DEVELOPMENT_BUILD && !UNITY_EDITOR
		Logger.Log("SetPosition on BuildGrid triggered.");
		#endif
        HIDE_GRID = false;
        if (pos != INVALID)
        {
            ObjectManager.Entry ent = ObjectManager.instance.getEntry(BuildGrid.Id);
            if (ent != null)
            {
                if (ent.obj != null)
                {
                    StoredDataModule module = ent.obj.GetComponent<StoredDataModule>();
                    ObjectTemplate template = ObjectTemplate.Templates[module.Template];
                    LOS_ACTIVE = template.NeedsLOS;
                    Position = pos;
                    SetWeapon(Weapon, ent.obj);
                }
                else
                {
                    Logger.Crash("BuildGrid SetPosition entry.obj is null");
                }
            }
        }
        Position = pos;
        m_bDirtyLos = true;
    }

    public static void SetWeapon(combat.WeaponTemplate template, GameObject obj)
    {
        Weapon = template;
        if (Weapon != null)
        {
            Vector3 objPos = obj.transform.position;
            m_plane = new Plane(Vector3.zero, Vector3.zero);
            m_plane.SetNormalAndPosition(Vector3.Cross(obj.transform.forward, Vector3.up), objPos);
            if (!TUTORIAL)
            {
                calcLOSRange();
            }
        }
    }

    public static bool ShowReflectorDecals(int id)
    {
        if (BuildGrid.Id == id)
        {
            if (Position != BuildGrid.INVALID || BuildGrid.ACTIVE_ROTATION)
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region unity loop
    void Start()
    {
        // LOS
        m_losStencilMesh = new GameObject("LOS Stencil");
        MeshFilter losStencilMeshFilter = m_losStencilMesh.AddComponent<MeshFilter>();
        losStencilMeshFilter.mesh.MarkDynamic();
        MeshRenderer losStencilMeshRenderer = m_losStencilMesh.AddComponent<MeshRenderer>();
        losStencilMeshRenderer.material = utils.MaterialCache.getMaterial("Material/LOSStencil");
        m_losDiffuseMesh = new GameObject("LOS Diffuse");
        MeshFilter losDiffuseMeshFilter = m_losDiffuseMesh.AddComponent<MeshFilter>();
        losDiffuseMeshFilter.mesh.MarkDynamic();
        MeshRenderer losDiffuseMeshRenderer = m_losDiffuseMesh.AddComponent<MeshRenderer>();
        m_losDiffuseMaterial = utils.MaterialCache.getMaterial("Material/LOSDiffuse");
        losDiffuseMeshRenderer.material = m_losDiffuseMaterial;
        // BuildGrid
        m_material = Resources.Load<Material>("World/BuildGridCell");
        m_buildGridMaterial = Resources.Load<Material>("UI/3D/Materials/BuildGrid");
        GameObject template = utils.TemplateCache.getTemplate("UI/3D/BuildGrid");
        m_buildGridMesh = template.GetComponent<MeshFilter>().mesh;
    }

    void OnDestroy()
    {
        if (m_buildGridMesh != null)
        {
            Destroy(m_buildGridMesh);
        }
        m_losStencilMesh = null;
        m_losDiffuseMesh = null;
        m_losDiffuseMaterial = null;
        m_material = null;
        m_buildGridMaterial = null;
        m_buildGridMesh = null;
    }

    void OnPostRender()
    {
        if (DISABLED)
        {
            return;
        }

        if (InvalidCells.Count > 0)
        {
            GL.PushMatrix();

            m_material.SetPass(0);
            GL.LoadProjectionMatrix(Camera.main.projectionMatrix);
            GL.Begin(GL.QUADS);

            foreach (Vector2 cellPos in BuildGrid.InvalidCells)
            {
                GL.Color(new Color(1f, 0f, 0f, 1f));
                float x = cellPos.x - 0.5f;
                float z = cellPos.y - 0.5f;

                GL.TexCoord2(0, 0);
                GL.Vertex3(x, 0.05f, z);
                GL.TexCoord2(0, 1);
                GL.Vertex3(x, 0.05f, z + 1);
                GL.TexCoord2(1, 1);
                GL.Vertex3(x + 1, 0.05f, z + 1);
                GL.TexCoord2(1, 0);
                GL.Vertex3(x + 1, 0.05f, z);
            }

            GL.End();
            GL.PopMatrix();
        }

        if (BuildGrid.SHOW_BUILD_CELLS)
        {
            GL.PushMatrix();

            m_material.SetPass(0);

            GL.LoadProjectionMatrix(Camera.main.projectionMatrix);

            GL.Begin(GL.QUADS);
            
            for (int z = 0; z < 95; z++)
            {
                for (int x = 0; x < 95; x++)
                {
                    int occupant = WorldGrid.instance.getAt(x, z);
                    int spawnID = WorldGrid.instance.spawnAt(x, z);

                    if (spawnID != 0)
                    {
                        GL.Color(new Color(1f, 0f, 1f, 1f));
                    }
                    else if (occupant == 0)
                    {
                        GL.Color(new Color(0f, 1f, 0f, 1f));
                    }
                    else if (occupant == int.MinValue + 1)
                    {
                        GL.Color(new Color(0f, 0f, 1f, 1f));
                    }
                    else
                    {
                        continue;
                    }
                    float fx = x - 0.5f;
                    float fz = z - 0.5f;

                    GL.TexCoord2(0, 0);
                    GL.Vertex3(fx, 0.05f, fz);
                    GL.TexCoord2(0, 1);
                    GL.Vertex3(fx, 0.05f, fz + 1);
                    GL.TexCoord2(1, 1);
                    GL.Vertex3(fx + 1, 0.05f, fz + 1);
                    GL.TexCoord2(1, 0);
                    GL.Vertex3(fx + 1, 0.05f, fz);
                }
            }

            GL.End();

            GL.PopMatrix();
        }
        if (Position != BuildGrid.INVALID && !ACTIVE_ROTATION && !HIDE_GRID)
        {
            drawGrid();
        }
    }

    void drawGrid()
    {
        if (VALID_PLACEMENT)
        {
            m_buildGridMaterial.SetColor("_ColorValid", VALID_COLOR);
        }
        else
        {
            m_buildGridMaterial.SetColor("_ColorValid", INVALID_COLOR);
        }
        m_buildGridMaterial.SetPass(0);

        Graphics.DrawMeshNow(m_buildGridMesh, Matrix4x4.TRS(Position,
            Quaternion.Euler(90f, 0f, 0f), Vector3.one));
    }

    static void calcLOSRange()
    {
        ObjectManager.Entry ent = ObjectManager.instance.getEntry(Id);
        if (ent != null)
        {
            updateMaxRange();

            StoredDataModule module = ent.obj.GetComponent<StoredDataModule>();
            ObjectTemplate template = ObjectTemplate.Templates[module.Template];
            m_losRadius += StructureModifiers.rangeAddition(template, Position, 0);
        }
    }
    struct LOSInfo
    {
        public Vector3 Position;
        public float Size;

        public LOSInfo(Vector3 position, float size)
        {
            this.Position = position;
            this.Size = size;
        }
    }

    void LateUpdate()
    {
        if (DISABLED)
        {
            return;
        }
        ObjectManager.Entry ent = ObjectManager.instance.getEntry(Id);
        if (ent == null)
        {
            m_losStencilMesh.transform.localScale = Vector3.zero;
            return;
        }
        if (Weapon != null && VALID_PLACEMENT && LOS_ACTIVE)
        {
            m_losStencilMesh.transform.localScale = Vector3.one;
            // LOS

            // For now we only need a sort of fixed step LOD here.  If players were able
            // to move the weapon then we would need to recompute the LOS.  But we
            // shouldn't need to recalculate every frame.
            if (m_bDirtyLos)
            {
                if (Weapon.Radius != 0 && Weapon.Angle == 0)
                {
                    DrawOrthoLOS();
                }
                else
                {
                    DrawCircleLos();
                }
                m_bDirtyLos = false;
            }
        }
        else
        {
            m_losStencilMesh.transform.localScale = Vector3.zero;
        }
    }

    void DrawOrthoLOS()
    {
        if (Position == INVALID)
        {
            m_losStencilMesh.SetActive(false);
            m_losDiffuseMesh.SetActive(false);
            return;
        }
        else
        {
            m_losStencilMesh.SetActive(true);
            m_losDiffuseMesh.SetActive(true);
        }
        Rect weaponLos = new Rect(0, (-Weapon.Radius / 2f) - 4, m_losRadius, Weapon.Radius + 8);
        Rect beamLos = new Rect(0, (-Weapon.Radius / 2f) - 1.5f, m_losRadius, Weapon.Radius + 3);
        Matrix4x4 worldToLos = Matrix4x4.TRS(Position, Quaternion.Euler(0, m_previousRotation - 90f, 0), Vector3.one);
        Matrix4x4 losToWorld = Matrix4x4.Inverse(worldToLos);

        List<LOSInfo> losBuildings = new List<LOSInfo>();

        // Check walls
        List<Vector3> wallPositions = world.WallManager.Instance.GetAllWallPositions();
        foreach (Vector3 pos in wallPositions)
        {
            Vector3 posInLos = losToWorld.MultiplyPoint(pos);
            Vector2 pos2 = new Vector2(posInLos.x, posInLos.z);
            if (beamLos.Contains(pos2))
            {
                losBuildings.Add(new LOSInfo(pos, 1f));
            }
        }

        // Check buildings
        foreach (var obj in ObjectManager.instance.PlayerUnits)
        {
            int playerId = obj.GetInstanceID();
            if (playerId == Id || world.BeamManager.Instance.getLink(Id) == playerId)
            {
                continue;
            }
            Vector3 objInLos = losToWorld.MultiplyPoint(obj.transform.position);
            Vector2 pos2 = new Vector2(objInLos.x, objInLos.z);
            if (weaponLos.Contains(pos2))
            {
                StoredDataModule module = obj.GetComponent<StoredDataModule>();
                ObjectTemplate template = ObjectTemplate.Templates[module.Template];
                losBuildings.Add(new LOSInfo(obj.transform.position, template.Size));
            }
        }

        Vector3 MeshOutDirection = worldToLos.MultiplyVector(Vector3.right);

        UpdateLOSMesh(losBuildings, m_losRadius + 1f, true, MeshOutDirection);
        UpdateLOSMaskOrtho(m_losRadius + 1f, Weapon.Radius + 1.5f);
    }
    
    // For beams or things that use the polygon collider
    void DrawCircleLos()
    {
        if (Position == INVALID)
        {
            m_losStencilMesh.SetActive(false);
            m_losDiffuseMesh.SetActive(false);
            return;
        }
        else
        {
            m_losStencilMesh.SetActive(true);
            m_losDiffuseMesh.SetActive(true);
        }
        List<LOSInfo> losBuildings = new List<LOSInfo>();
        // Check buildings
        foreach (var obj in ObjectManager.instance.PlayerUnits)
        {
            if (obj.GetInstanceID() == Id)
            {
                continue;
            }
            if (Vector3.Distance(Position, obj.transform.position) < m_losRadius + 3f)
            {
                StoredDataModule module = obj.GetComponent<StoredDataModule>();
                ObjectTemplate template = ObjectTemplate.Templates[module.Template];
                losBuildings.Add(new LOSInfo(obj.transform.position, template.Size));
            }
        }

        // Check walls
        List<Vector3> wallPositions = world.WallManager.Instance.GetAllWallPositions();
        foreach (Vector3 pos in wallPositions)
        {
            if (Vector3.Distance(Position, pos) < m_losRadius + 1f)
            {
                losBuildings.Add(new LOSInfo(new Vector3(pos.x, 0, pos.z), 1f));
            }
        }

        UpdateLOSMesh(losBuildings, m_losRadius + 1f, false, Vector3.zero);
        UpdateLOSDiffuse(m_losRadius + 1f);
    }

    void UpdateLOSMaskOrtho(float length, float width)
    {
        // Update LOS diffuse material to correct center point
        m_losDiffuseMaterial.SetVector("_CenterPosition", new Vector4(Position.x, 0, Position.z));
        m_losDiffuseMaterial.SetFloat("_WeaponRange", length);

        // Update LOS diffuse mesh to correct center point and range
        m_losDiffuseMesh.transform.position = Position;
        m_losDiffuseMesh.transform.rotation = Quaternion.Euler(new Vector3(0, m_previousRotation, 0));

        // Update LOS diffuse mesh generation function to create plane for beam
        MeshFilter losDiffuseFilter = m_losDiffuseMesh.GetComponent<MeshFilter>();
        Vector3[] vertices = new Vector3[4];
        int[] indices = new int[6];
        float halfWide = width / 2f;
        vertices[0] = new Vector3(-halfWide, 0.1f, 0); // Lower left
        vertices[1] = new Vector3(-halfWide, 0.1f, length);// Upper left
        vertices[2] = new Vector3(halfWide, 0.1f, length);// Upper right
        vertices[3] = new Vector3(halfWide, 0.1f, 0);// Lower right
        indices[0] = 0;
        indices[1] = 1;
        indices[2] = 2;
        indices[3] = 0;
        indices[4] = 2;
        indices[5] = 3;
        losDiffuseFilter.mesh.Clear();
        losDiffuseFilter.mesh.vertices = vertices;
        losDiffuseFilter.mesh.SetIndices(indices, MeshTopology.Triangles, 0);
    }
    void UpdateLOSDiffuse(float size)
    {
        // Set mesh diffuse material
        MeshFilter losDiffuseMeshFilter = m_losDiffuseMesh.GetComponent<MeshFilter>();
        if(Weapon.Angle != 0)
        {
            int pieces = (int)(Weapon.Angle * 0.4f);
            float anglePerPiece = Weapon.Angle / pieces;
            losDiffuseMeshFilter.mesh = MeshUtils.CreatePieSlice(size, -Weapon.Angle / 2f, (Weapon.Angle / 2f) - anglePerPiece * 2f, pieces);
        }
        else
        {
            losDiffuseMeshFilter.mesh = MeshUtils.CreatePieSlice(size, 0, 360, 64);
        }

        
        m_losDiffuseMesh.transform.position = Position;
        m_losDiffuseMesh.transform.rotation = Quaternion.Euler(new Vector3(0, m_previousRotation, 0));
        m_losDiffuseMaterial.SetVector("_CenterPosition", new Vector4(Position.x, 0, Position.z));
        m_losDiffuseMaterial.SetFloat("_WeaponRange", size);
    }

    void UpdateLOSMesh(List<LOSInfo> losList, float radius, bool ortho, Vector3 orthoDirection)
    {
        Vector3 uVo = ortho ? Vector3.Normalize(orthoDirection) : Vector3.zero;
        MeshFilter losStencilMeshFilter = m_losStencilMesh.GetComponent<MeshFilter>();
        m_losStencilMesh.transform.position = new Vector3(Position.x, 0.1f, Position.z);
        int vertexCount = losList.Count * 8;
        int indexCount = losList.Count * 24;
        Vector3[] vertices = new Vector3[vertexCount];
        for (int i = 0; i < losList.Count; i++)
        {
            float halfSize = losList[i].Size / 2f;
            Vector3 o = losList[i].Position - Position;
            int idx = i * 8;
            vertices[idx] = new Vector3(-halfSize, 0, -halfSize) + o;
            vertices[idx + 1] = new Vector3(-halfSize, 0, halfSize) + o;
            vertices[idx + 2] = new Vector3(halfSize, 0, halfSize) + o;
            vertices[idx + 3] = new Vector3(halfSize, 0, -halfSize) + o;
            if (ortho)
            {
                vertices[idx + 4] = vertices[idx] + uVo * radius;
                vertices[idx + 5] = vertices[idx + 1] + uVo * radius;
                vertices[idx + 6] = vertices[idx + 2] + uVo * radius;
                vertices[idx + 7] = vertices[idx + 3] + uVo * radius;
            }
            else
            {
                radius *= 1.25f;
                vertices[idx + 4] = Vector3.Normalize(vertices[idx]) * radius;
                vertices[idx + 5] = Vector3.Normalize(vertices[idx + 1]) * radius;
                vertices[idx + 6] = Vector3.Normalize(vertices[idx + 2]) * radius;
                vertices[idx + 7] = Vector3.Normalize(vertices[idx + 3]) * radius;
            }
        }
        int[] indices = new int[indexCount];
        int curIdx = 0;
        for (int i = 0; i < losList.Count; i++)
        {
            int idx = i * 8;
            indices[curIdx++] = idx;
            indices[curIdx++] = idx + 1;
            indices[curIdx++] = idx + 5;

            indices[curIdx++] = idx;
            indices[curIdx++] = idx + 5;
            indices[curIdx++] = idx + 4;

            indices[curIdx++] = idx + 1;
            indices[curIdx++] = idx + 2;
            indices[curIdx++] = idx + 6;

            indices[curIdx++] = idx + 1;
            indices[curIdx++] = idx + 6;
            indices[curIdx++] = idx + 5;

            indices[curIdx++] = idx + 2;
            indices[curIdx++] = idx + 3;
            indices[curIdx++] = idx + 7;

            indices[curIdx++] = idx + 2;
            indices[curIdx++] = idx + 7;
            indices[curIdx++] = idx + 6;

            indices[curIdx++] = idx + 3;
            indices[curIdx++] = idx;
            indices[curIdx++] = idx + 4;

            indices[curIdx++] = idx + 3;
            indices[curIdx++] = idx + 4;
            indices[curIdx++] = idx + 7;
        }
        losStencilMeshFilter.mesh.Clear();
        losStencilMeshFilter.mesh.vertices = vertices;
        losStencilMeshFilter.mesh.SetIndices(indices, MeshTopology.Triangles, 0);
    }
    #endregion

    void Update()
    {
        if (Id == 0)
            return;

        ObjectManager.Entry ent = ObjectManager.instance.getEntry(Id);
        if (ent == null)
            return;
        if (!LOS_ACTIVE)
            return;
        if (m_previousRotation != ent.transform.rotation.eulerAngles.y)
        {
            m_previousRotation = ent.transform.rotation.eulerAngles.y;
        }
        else
        {
            return;
        }
        
        // Check to prevent invalid referencing messages because tutorial weapon is stored in Weapon/Id, not BeamManager.
        if (Weapon == null)
        {
            return;
        }

        if (!Weapon.UpdateLosOnRotate)
        {
            return;
        }
        m_bDirtyLos = true;
    }
}
