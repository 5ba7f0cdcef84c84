using UnityEngine;

// Flat float arrays of mesh data and back, as MeshSerializer stores them: 3 floats a Vector3,
// 2 a Vector2, 4 (r, g, b, a) a Color. A null array reads as empty.
// And the meshes that the code builds itself. Their triangles turn clockwise as seen from the side
// that shows, as Unity draws them: from above (+y) for the flat ones, from -z for the quad.
public static class MeshUtils
{
	public static float[] Vector3ToFloat(Vector3[] vectors)
	{
		if (vectors == null) return new float[0];
		float[] floats = new float[vectors.Length * 3];
		for (int i = 0; i < vectors.Length; ++i) {
			floats[i * 3] = vectors[i].x;
			floats[i * 3 + 1] = vectors[i].y;
			floats[i * 3 + 2] = vectors[i].z;
		}
		return floats;
	}

	public static float[] Vector2ToFloat(Vector2[] vectors)
	{
		if (vectors == null) return new float[0];
		float[] floats = new float[vectors.Length * 2];
		for (int i = 0; i < vectors.Length; ++i) {
			floats[i * 2] = vectors[i].x;
			floats[i * 2 + 1] = vectors[i].y;
		}
		return floats;
	}

	public static float[] ColorToFloat(Color[] colors)
	{
		if (colors == null) return new float[0];
		float[] floats = new float[colors.Length * 4];
		for (int i = 0; i < colors.Length; ++i) {
			floats[i * 4] = colors[i].r;
			floats[i * 4 + 1] = colors[i].g;
			floats[i * 4 + 2] = colors[i].b;
			floats[i * 4 + 3] = colors[i].a;
		}
		return floats;
	}

	public static Vector3[] FloatToVector3(float[] floats)
	{
		if (floats == null) return new Vector3[0];
		Vector3[] vectors = new Vector3[floats.Length / 3];
		for (int i = 0; i < vectors.Length; ++i) {
			vectors[i] = new Vector3(floats[i * 3], floats[i * 3 + 1], floats[i * 3 + 2]);
		}
		return vectors;
	}

	public static Vector2[] FloatToVector2(float[] floats)
	{
		if (floats == null) return new Vector2[0];
		Vector2[] vectors = new Vector2[floats.Length / 2];
		for (int i = 0; i < vectors.Length; ++i) {
			vectors[i] = new Vector2(floats[i * 2], floats[i * 2 + 1]);
		}
		return vectors;
	}

	public static Color[] FloatToColor(float[] floats)
	{
		if (floats == null) return new Color[0];
		Color[] colors = new Color[floats.Length / 4];
		for (int i = 0; i < colors.Length; ++i) {
			colors[i] = new Color(floats[i * 4], floats[i * 4 + 1], floats[i * 4 + 2], floats[i * 4 + 3]);
		}
		return colors;
	}

	// A flat pie slice on the ground (xz) around the origin, of radius, from startAngle to endAngle in
	// degrees about y (0 along +z, 90 along +x, as Quaternion.Euler(0, angle, 0) turns), in pieces
	// triangles. uv maps the square around the full circle.
	public static Mesh CreatePieSlice(float radius, float startAngle, float endAngle, int pieces)
	{
		pieces = Mathf.Max(pieces, 1);
		if (endAngle < startAngle) {
			float t = startAngle; startAngle = endAngle; endAngle = t;
		}
		Vector3[] vertices = new Vector3[pieces + 2];
		Vector2[] uv = new Vector2[pieces + 2];
		int[] triangles = new int[pieces * 3];
		vertices[0] = Vector3.zero;
		uv[0] = new Vector2(0.5f, 0.5f);
		for (int i = 0; i <= pieces; ++i) {
			float angle = Mathf.Lerp(startAngle, endAngle, (float)i / pieces) * Mathf.Deg2Rad;
			vertices[i + 1] = new Vector3(Mathf.Sin(angle) * radius, 0f, Mathf.Cos(angle) * radius);
			uv[i + 1] = new Vector2(0.5f + Mathf.Sin(angle) * 0.5f, 0.5f + Mathf.Cos(angle) * 0.5f);
		}
		for (int i = 0; i < pieces; ++i) {
			triangles[i * 3] = 0;
			triangles[i * 3 + 1] = i + 1;
			triangles[i * 3 + 2] = i + 2;
		}
		return build("PieSlice", vertices, uv, triangles);
	}

	// A flat ring on the ground (xz) of radius, thickness wide (half inside, half outside), in
	// segments quads. uv spans the rectangle uvMin-uvMax and uv2 the rectangle uv2Min-uv2Max: u from
	// the inner edge to the outer one, v around the ring from angle 0 (+x) through +z.
	public static Mesh CreateCircle(float radius, float thickness, int segments, Vector2 uvMin, Vector2 uvMax, Vector2 uv2Min, Vector2 uv2Max)
	{
		segments = Mathf.Max(segments, 3);
		float inner = radius - thickness * 0.5f;
		float outer = radius + thickness * 0.5f;
		Vector3[] vertices = new Vector3[(segments + 1) * 2];
		Vector2[] uv = new Vector2[vertices.Length];
		Vector2[] uv2 = new Vector2[vertices.Length];
		int[] triangles = new int[segments * 6];
		for (int i = 0; i <= segments; ++i) {
			float f = (float)i / segments;
			float angle = f * Mathf.PI * 2f;
			Vector3 dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
			vertices[i * 2] = dir * inner;
			vertices[i * 2 + 1] = dir * outer;
			uv[i * 2] = new Vector2(uvMin.x, Mathf.Lerp(uvMin.y, uvMax.y, f));
			uv[i * 2 + 1] = new Vector2(uvMax.x, Mathf.Lerp(uvMin.y, uvMax.y, f));
			uv2[i * 2] = new Vector2(uv2Min.x, Mathf.Lerp(uv2Min.y, uv2Max.y, f));
			uv2[i * 2 + 1] = new Vector2(uv2Max.x, Mathf.Lerp(uv2Min.y, uv2Max.y, f));
		}
		for (int i = 0; i < segments; ++i) {
			int t = i * 6, v = i * 2;
			triangles[t] = v;
			triangles[t + 1] = v + 2;
			triangles[t + 2] = v + 1;
			triangles[t + 3] = v + 2;
			triangles[t + 4] = v + 3;
			triangles[t + 5] = v + 1;
		}
		Mesh mesh = build("Circle", vertices, uv, triangles);
		mesh.uv2 = uv2;
		return mesh;
	}

	// A quad in the xy plane centred on the origin, facing -z: vertices 0 and 1 on the right edge,
	// 2 and 3 on the left, 0 and 2 at the bottom, 1 and 3 at the top; uv spans 0-1.
	public static Mesh CreateQuad(float width, float height)
	{
		float w = width * 0.5f, h = height * 0.5f;
		Vector3[] vertices = new Vector3[] {
			new Vector3(w, -h, 0f), new Vector3(w, h, 0f), new Vector3(-w, -h, 0f), new Vector3(-w, h, 0f)
		};
		Vector2[] uv = new Vector2[] {
			new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 0f), new Vector2(0f, 1f)
		};
		Mesh mesh = build("Quad", vertices, uv, new int[] { 2, 3, 1, 2, 1, 0 });
		mesh.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
		return mesh;
	}

	// A ribbon along the path positions, turned at each point by rotations (forward along the path,
	// up off the surface): width wide across the rotation's right axis, in rows of across vertices
	// (at least 2). u runs across the ribbon and v along it, 0 to 1.
	public static Mesh CreateSplineMesh(Vector3[] positions, Quaternion[] rotations, float width, int across)
	{
		across = Mathf.Max(across, 2);
		int rows = positions.Length;
		Vector3[] vertices = new Vector3[rows * across];
		Vector3[] normals = new Vector3[vertices.Length];
		Vector2[] uv = new Vector2[vertices.Length];
		int[] triangles = new int[Mathf.Max(rows - 1, 0) * (across - 1) * 6];
		for (int r = 0; r < rows; ++r) {
			Vector3 right = rotations[r] * Vector3.right;
			Vector3 up = rotations[r] * Vector3.up;
			float v = rows > 1 ? (float)r / (rows - 1) : 0f;
			for (int a = 0; a < across; ++a) {
				float u = (float)a / (across - 1);
				vertices[r * across + a] = positions[r] + right * ((u - 0.5f) * width);
				normals[r * across + a] = up;
				uv[r * across + a] = new Vector2(u, v);
			}
		}
		int t = 0;
		for (int r = 0; r < rows - 1; ++r) {
			for (int a = 0; a < across - 1; ++a) {
				int v0 = r * across + a, v1 = v0 + across;
				// The rotations' forward points back along the path, so a later row lies behind.
				triangles[t++] = v0;
				triangles[t++] = v0 + 1;
				triangles[t++] = v1;
				triangles[t++] = v1;
				triangles[t++] = v0 + 1;
				triangles[t++] = v1 + 1;
			}
		}
		Mesh mesh = build("Spline", vertices, uv, triangles);
		mesh.normals = normals;
		return mesh;
	}

	// Fills mesh with a flat hexagon on the ground (xz) around the origin, of outer radius size with
	// corners along +x and -x (as the sectors are laid out), each of its six triangles cut into
	// subdivisions x subdivisions smaller ones. uv maps the square around it.
	public static void Create3DHexSubDivision(float size, int subdivisions, ref Mesh mesh)
	{
		int n = Mathf.Max(subdivisions, 1);
		int perSector = (n + 1) * (n + 2) / 2;
		Vector3[] vertices = new Vector3[perSector * 6];
		Vector2[] uv = new Vector2[vertices.Length];
		Vector3[] normals = new Vector3[vertices.Length];
		int[] triangles = new int[6 * n * n * 3];
		int t = 0;
		for (int k = 0; k < 6; ++k) {
			// Clockwise from above: the centre, the corner at the larger angle, then the smaller.
			Vector3 b = hexCorner(k + 1, size), c = hexCorner(k, size);
			int first = k * perSector;
			for (int i = 0; i <= n; ++i) {
				for (int j = 0; j <= i; ++j) {
					Vector3 p = b * ((float)(i - j) / n) + c * ((float)j / n);
					int index = first + gridIndex(i, j);
					vertices[index] = p;
					uv[index] = new Vector2(0.5f + p.x / (size * 2f), 0.5f + p.z / (size * 2f));
					normals[index] = Vector3.up;
				}
			}
			for (int i = 0; i < n; ++i) {
				for (int j = 0; j <= i; ++j) {
					triangles[t++] = first + gridIndex(i, j);
					triangles[t++] = first + gridIndex(i + 1, j);
					triangles[t++] = first + gridIndex(i + 1, j + 1);
					if (j < i) {
						triangles[t++] = first + gridIndex(i, j);
						triangles[t++] = first + gridIndex(i + 1, j + 1);
						triangles[t++] = first + gridIndex(i, j + 1);
					}
				}
			}
		}
		if (mesh == null) mesh = new Mesh();
		mesh.Clear();
		mesh.name = "HexSubDivision";
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uv;
		mesh.triangles = triangles;
	}

	private static Vector3 hexCorner(int k, float size)
	{
		float angle = k * 60f * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(angle) * size, 0f, Mathf.Sin(angle) * size);
	}

	// Row i of a triangle grid holds i + 1 points.
	private static int gridIndex(int i, int j)
	{
		return i * (i + 1) / 2 + j;
	}

	private static Mesh build(string name, Vector3[] vertices, Vector2[] uv, int[] triangles)
	{
		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		return mesh;
	}
}
