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
		MeshRenderer component = base.GetComponent<MeshRenderer>();
		component.material.SetColor("_Tint", color);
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
		float num = 0f;
		int num2 = Mathf.Min(this.length, this.nodes.Count);
		for (int i = 0; i < num2 - 1; i++)
		{
			int num3 = this.nodes.Count - 1 - i;
			if (num3 != 0)
			{
				Vector3 pos = this.nodes[num3 - 1].pos;
				num += (pos - this.nodes[num3].pos).magnitude;
			}
		}
		int num4 = 2 * num2;
		int num5 = 6 * (num2 - 1);
		Vector3[] array = new Vector3[num4];
		Vector2[] array2 = new Vector2[num4];
		int[] array3 = new int[num5];
		int num6 = 0;
		Vector3 forward = SIFGameWorld.instance.gameCamera.transform.forward;
		Vector3 vector = Vector3.up;
		float num7 = 1f;
		float num8 = 0f;
		for (int j = 0; j < num2; j++)
		{
			int num9 = this.nodes.Count - 1 - j;
			if (num > float.Epsilon)
			{
				num7 = Mathf.Max(0f, 1f - num8 / num);
			}
			Vector3 pos2 = this.nodes[num9].pos;
			if (num9 != 0)
			{
				Vector3 vector2 = this.nodes[num9 - 1].pos - pos2;
				float magnitude = vector2.magnitude;
				if (magnitude > 1E-05f)
				{
					vector2.Normalize();
					vector = Vector3.Cross(forward, vector2);
				}
				num8 += magnitude;
			}
			array[num6] = pos2 + vector * this.width * num7;
			array2[num6++] = new Vector2(1f - num7, 0f);
			array[num6] = pos2 - vector * this.width * num7;
			array2[num6++] = new Vector2(1f - num7, 1f);
		}
		int num10 = 0;
		for (int k = 0; k < num2 - 1; k++)
		{
			array3[num10++] = k * 2;
			array3[num10++] = k * 2 + 2;
			array3[num10++] = k * 2 + 1;
			array3[num10++] = k * 2 + 2;
			array3[num10++] = k * 2 + 3;
			array3[num10++] = k * 2 + 1;
		}
		for (int l = 0; l < num4; l++)
		{
			array[l] = base.transform.InverseTransformPoint(array[l]);
		}
		_mesh.vertices = array;
		_mesh.uv = array2;
		_mesh.triangles = array3;
	}

	public float width = 0.12f;

	public float minNodeDist = 0.01f;

	public int length = 5;

	private Mesh mesh;

	private MeshFilter meshFilter;

	private List<TrailNode> nodes = new List<TrailNode>();
}
