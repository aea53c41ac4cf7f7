/*
 * Draws a ribbon trail behind the object. Each frame Update records the world position, keeps the
 * newest length positions and rebuilds a mesh from them. Each position gives two vertices offset
 * sideways across the camera's view. The ribbon narrows from full width at the newest position to
 * none at the oldest, and the vertices are moved into local space before they are assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrailComponent : MonoBehaviour
{
	private void Start()
	{
		this.meshFilter = base.GetComponent<MeshFilter>();
		this.mesh = new Mesh();
		this.meshFilter.mesh = this.mesh;
	}

	public void SetColor(Color color)
	{
		MeshRenderer meshRenderer = base.GetComponent<MeshRenderer>();
		meshRenderer.material.SetColor("_Tint", color);
	}

	private void Update()
	{
		this.nodes.Add(new TrailNode(base.transform.position));
		if (this.nodes.Count > this.length)
		{
			this.nodes.RemoveRange(0, this.nodes.Count - this.length);
		}
		this.GenerateMesh(this.mesh);
	}

	public void GenerateMesh(Mesh _mesh)
	{
		_mesh.Clear();
		if (this.nodes.Count < 2)
		{
			return;
		}
		// This first pass sums the distances between kept nodes to get the trail length used for
		// tapering.
		float trailLength = 0f;
		int nodeCount = Mathf.Min(this.length, this.nodes.Count);
		for (int i = 0; i < nodeCount - 1; i++)
		{
			int nodeIndex = this.nodes.Count - 1 - i;
			if (nodeIndex != 0)
			{
				Vector3 prevPos = this.nodes[nodeIndex - 1].pos;
				trailLength += (prevPos - this.nodes[nodeIndex].pos).magnitude;
			}
		}
		int vertexCount = 2 * nodeCount;
		// Each pair of neighbouring nodes gives a quad made of two triangles, so 5 nodes give 10
		// vertices and 24 indices.
		int indexCount = 6 * (nodeCount - 1);
		Vector3[] vertices = new Vector3[vertexCount];
		Vector2[] uvs = new Vector2[vertexCount];
		int[] triangles = new int[indexCount];
		int vertex = 0;
		Vector3 forward = SIFGameWorld.instance.gameCamera.transform.forward;
		Vector3 side = Vector3.up;
		float taper = 1f;
		float distance = 0f;
		for (int j = 0; j < nodeCount; j++)
		{
			int nodeIndex = this.nodes.Count - 1 - j;
			if (trailLength > float.Epsilon)
			{
				// Taper falls with distance from the newest node: with 5 nodes spaced 1 apart it
				// is 1, 0.75, 0.5, 0.25 and 0.
				taper = Mathf.Max(0f, 1f - distance / trailLength);
			}
			Vector3 nodePos = this.nodes[nodeIndex].pos;
			if (nodeIndex != 0)
			{
				Vector3 toPrev = this.nodes[nodeIndex - 1].pos - nodePos;
				float magnitude = toPrev.magnitude;
				// For a near-zero step, the previous side vector is reused, or Vector3.up at the
				// start.
				if (magnitude > 1E-05f)
				{
					toPrev.Normalize();
					side = Vector3.Cross(forward, toPrev);
				}
				distance += magnitude;
			}
			vertices[vertex] = nodePos + side * this.width * taper;
			uvs[vertex++] = new Vector2(1f - taper, 0f);
			vertices[vertex] = nodePos - side * this.width * taper;
			uvs[vertex++] = new Vector2(1f - taper, 1f);
		}
		int index = 0;
		for (int k = 0; k < nodeCount - 1; k++)
		{
			triangles[index++] = k * 2;
			triangles[index++] = k * 2 + 2;
			triangles[index++] = k * 2 + 1;
			triangles[index++] = k * 2 + 2;
			triangles[index++] = k * 2 + 3;
			triangles[index++] = k * 2 + 1;
		}
		for (int l = 0; l < vertexCount; l++)
		{
			// Nodes are stored in world space, so the vertices are converted to this object's
			// local space for the mesh.
			vertices[l] = base.transform.InverseTransformPoint(vertices[l]);
		}
		_mesh.vertices = vertices;
		_mesh.uv = uvs;
		_mesh.triangles = triangles;
	}

	public float width = 0.12f;

	public float minNodeDist = 0.01f;

	public int length = 5;

	private Mesh mesh;

	private MeshFilter meshFilter;

	private List<TrailNode> nodes = new List<TrailNode>();
}
