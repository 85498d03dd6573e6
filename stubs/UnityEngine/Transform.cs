// Stand-in for UnityEngine.Transform (Unity engine): the hierarchy, local and world position, rotation and scale with real maths.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space
	{
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;
		Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		public bool hasChanged { get; set; } = true;

		internal void CopyFrom(Transform other)
		{
			m_localPosition = other.m_localPosition;
			m_localRotation = other.m_localRotation;
			m_localScale = other.m_localScale;
			m_parent = other.m_parent;
			if (m_parent != null)
			{
				m_parent.m_children[m_parent.m_children.IndexOf(other)] = this;
			}
			m_children.AddRange(other.m_children);
			foreach (Transform child in m_children)
			{
				child.m_parent = this;
			}
			other.m_children.Clear();
			other.m_parent = null;
		}

		#region Local and world values

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// Multiplies the scales axis by axis and ignores rotation, while Unity derives the scale
		/// from the whole world matrix, so the two differ under a rotated parent with unequal
		/// scales.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void Translate(float x, float y, float z)
		{
			position += TransformDirection(new Vector3(x, y, z));
		}

		/// <summary>Turns by the Euler angles about the object's own axes (Space.Self, the one space that the callers name).</summary>
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			localRotation = m_localRotation * Quaternion.Euler(eulers);
		}

		/// <summary>Turns by angle about the axis taken in the object's own space.</summary>
		public void Rotate(Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, TransformDirection(axis));
			rotation = q * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction != Vector3.zero)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		#endregion

		#region Hierarchy

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return m_parent == null ? this : m_parent.root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_parent)
			{
				return;
			}
			if (parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("Cannot parent " + name + " under its own child");
				return;
			}
			List<GameObject> subtree = gameObject.Subtree().ToList();
			List<bool> before = subtree.Select(g => g.activeInHierarchy).ToList();
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			m_parent?.m_children.Remove(this);
			m_parent = parent;
			m_parent?.m_children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			hasChanged = true;
			GameObject.UpdateActivation(subtree, before);
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		internal void SetParentQuietly(Transform parent)
		{
			m_parent = parent;
			parent.m_children.Add(this);
		}

		internal void DetachFromParent()
		{
			m_parent?.m_children.Remove(this);
			m_parent = null;
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				current = current.m_children.FirstOrDefault(c => c.name == part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToList().GetEnumerator();
		}

		#endregion
	}
}
