/*
 * Keeps one Unity Mesh per rope, with vertex, uv, colour and index arrays sized once for the
 * maximum segment count and reused every frame. UpdateMesh writes two vertices per segment, pushed
 * sideways from the rope line and placed relative to transformPos. SetMeshValues rebuilds the
 * indices for the current segment count and copies every array into the mesh, so it should run
 * after UpdateMesh has filled the arrays.
 */
using UnityEngine;

/// <summary>
/// Triangle strip drawn along a rope's segments. UpdateMesh only fills arrays, so it may run off
/// the main thread; SetMeshValues hands them to the mesh.
/// </summary>
public class RopeMesh
{
	private const float width = 0.2f;

	public Mesh mesh;

	private Vector3[] vertices;
	private Vector2[] uv;
	private Color[] colors;
	private int[] triangles;

	public RopeMesh(int maxSegments)
	{
		mesh = new Mesh();
		vertices = new Vector3[maxSegments * 2];
		uv = new Vector2[maxSegments * 2];
		colors = new Color[maxSegments * 2];
		// Each gap between adjacent segments is a quad of two triangles, so it takes six indices.
		triangles = new int[(maxSegments - 1) * 6];
	}

	public void UpdateMesh(RopeBody body, LevelType levelType)
	{
		if (!body.enabled)
		{
			return;
		}
		Color color = levelType == LevelType.space ? Color.black : Color.white;
		int last = body.segmentCount - 1;
		for (int i = 0; i <= last; i++)
		{
			Vector2 p = (Vector2)body.segment[i];
			// Direction from the previous point to the next one, clamped at the ends; segment 0,
			// for example, uses points 0 and 1.
			Vector2 along = (Vector2)body.segment[i < last ? i + 1 : last] - (Vector2)body.segment[i > 0 ? i - 1 : 0];
			// Perpendicular scaled to half the width, so the strip is 0.2 wide. It is zero when
			// the neighbouring points coincide.
			Vector2 side = new Vector2(-along.y, along.x).normalized * (width * 0.5f);
			Vector3 local = new Vector3(p.x - body.transformPos.x, p.y - body.transformPos.y, 0f);
			vertices[i * 2] = local + (Vector3)side;
			vertices[i * 2 + 1] = local - (Vector3)side;
			uv[i * 2] = new Vector2(i, 1f);
			uv[i * 2 + 1] = new Vector2(i, 0f);
			colors[i * 2] = color;
			colors[i * 2 + 1] = color;
		}
	}

	public void SetMeshValues(int segmentCount)
	{
		for (int i = 0; i < triangles.Length / 6; i++)
		{
			bool used = i < segmentCount - 1;
			int v = i * 2;
			// Unused quads get all-zero indices, forming degenerate triangles that draw nothing,
			// so the index array length never changes.
			triangles[i * 6] = used ? v : 0;
			triangles[i * 6 + 1] = used ? v + 2 : 0;
			triangles[i * 6 + 2] = used ? v + 1 : 0;
			triangles[i * 6 + 3] = used ? v + 1 : 0;
			triangles[i * 6 + 4] = used ? v + 2 : 0;
			triangles[i * 6 + 5] = used ? v + 3 : 0;
		}
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.colors = colors;
		mesh.triangles = triangles;
	}
}
