// Stand-in for the engine's UnityEngine.Transform: local position, rotation and scale under a parent, and the child list.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform m_Parent;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get => m_LocalPosition;
			set => m_LocalPosition = value;
		}

		public Quaternion localRotation
		{
			get => m_LocalRotation;
			set => m_LocalRotation = value;
		}

		public Vector3 localScale
		{
			get => m_LocalScale;
			set => m_LocalScale = value;
		}

		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}

		/// <summary>
		/// Scales multiply component by component and ignore the parent's rotation, as
		/// TransformPoint and InverseTransformPoint do; Unity works through the full matrices, so
		/// under a rotated parent with non-uniform scale its lossyScale and points differ from
		/// these.
		/// </summary>
		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 localEulerAngles
		{
			get => m_LocalRotation.eulerAngles;
			set => m_LocalRotation = Quaternion.Euler(value);
		}

		public Vector3 right
		{
			get => rotation * Vector3.right;
			set => rotation = Quaternion.FromToRotation(Vector3.right, value);
		}

		public Vector3 up
		{
			get => rotation * Vector3.up;
			set => rotation = Quaternion.FromToRotation(Vector3.up, value);
		}

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null)
				{
					t = t.m_Parent;
				}
				return t;
			}
		}

		public int childCount => children.Count;

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>
		/// A Transform without a parent is left where it is here; in Unity, SetAsLastSibling on a
		/// root object moves it to the end of the scene's root order.
		/// </summary>
		public void SetAsLastSibling()
		{
			if (m_Parent != null)
			{
				m_Parent.children.Remove(this);
				m_Parent.children.Add(this);
			}
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent)
			{
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = m_GameObject.activeInHierarchy;
			Link(parent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				m_LocalScale = m_Parent == null ? scale : Divide(scale, m_Parent.lossyScale);
			}
			bool now = m_GameObject.activeInHierarchy;
			if (was && !now)
			{
				EngineLoop.DeactivateTree(m_GameObject);
			}
			else if (!was && now)
			{
				EngineLoop.ActivateTree(m_GameObject);
			}
		}

		// Re-links without keeping the world pose and without lifecycle calls.
		internal void Link(Transform parent)
		{
			m_Parent?.children.Remove(this);
			m_Parent = parent;
			parent?.children.Add(this);
		}

		public void DetachChildren()
		{
			foreach (Transform child in children.ToArray())
			{
				child.SetParent(null);
			}
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public void Rotate(Vector3 eulers)
		{
			m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
		}

		internal Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Scale(lossyScale, p);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			return Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);
		}

		// Puts another Transform (a RectTransform) in this one's place, keeping the pose and the hierarchy.
		internal void ReplaceWith(Transform t)
		{
			t.m_GameObject = m_GameObject;
			t.m_LocalPosition = m_LocalPosition;
			t.m_LocalRotation = m_LocalRotation;
			t.m_LocalScale = m_LocalScale;
			t.m_Parent = m_Parent;
			t.children = children;
			if (m_Parent != null)
			{
				m_Parent.children[m_Parent.children.IndexOf(this)] = t;
			}
			foreach (Transform child in children)
			{
				child.m_Parent = t;
			}
			m_GameObject.components[0] = t;
			children = new List<Transform>();
			m_Parent = null;
			destroyed = true;
		}

		static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}
}
