// Stand-in for Unity's immediate-mode drawing (GL, Graphics, GUI): they draw nothing; what a frame
// draws is kept in their Drawn lists (cleared as each frame starts) for the host and tests to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GL
    {
        static Color s_color = UnityEngine.Color.white;
        public static readonly List<(Vector3 vertex, Color color)> Drawn = new List<(Vector3, Color)>();

        public const int LINES = 1;
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { s_color = c; }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        /// <summary>
        /// The vertex is kept as given, because the matrices set through PushMatrix and
        /// LoadProjectionMatrix, which Unity applies when drawing, are not tracked here.
        /// </summary>
        public static void Vertex(Vector3 v) { Drawn.Add((v, s_color)); }
        public static void Vertex3(float x, float y, float z) { Vertex(new Vector3(x, y, z)); }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class Graphics
    {
        public static readonly List<(Mesh mesh, Matrix4x4 matrix, Material material)> Drawn = new List<(Mesh, Matrix4x4, Material)>();

        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { Drawn.Add((mesh, matrix, material)); }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { Drawn.Add((mesh, matrix, null)); }
    }

    public static class GUI
    {
        public static Color color { get; set; } = UnityEngine.Color.white;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static readonly List<(Rect rect, Color color)> Drawn = new List<(Rect, Color)>();

        /// <summary>
        /// The rect is kept as given, because GUI.matrix, which Unity applies when drawing, is not
        /// applied here.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { Drawn.Add((position, color)); }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 pivot = pivotPoint;
            GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one)
                * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
}
