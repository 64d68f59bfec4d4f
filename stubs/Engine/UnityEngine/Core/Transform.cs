// Stands in for the Unity engine here: UnityEngine.Transform and RectTransform (hierarchy and TRS maths through the parent chain; no layout).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform p;
		internal List<Transform> kids = new List<Transform>();
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform() { }

		internal void Take(Transform t)
		{
			lp = t.lp; lr = t.lr; ls = t.ls; p = t.p; kids = t.kids; go = t.go;
			if (p is not null) p.kids[p.kids.IndexOf(t)] = this;
			foreach (var k in kids) k.p = this;
			go.comps[go.comps.IndexOf(t)] = this;
			go.tr = this;
		}

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Vector3 position { get => p is null ? lp : p.TransformPoint(lp); set => lp = p is null ? value : p.InverseTransformPoint(value); }
		public Quaternion rotation { get => p is null ? lr : p.rotation * lr; set => lr = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 up => rotation * Vector3.up;
		Vector3 Lossy() => p is null ? ls : Vector3.Scale(p.Lossy(), ls);

		public Transform parent { get => p; set => SetParent(value); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 wp = position, s = Lossy();
			Quaternion wr = rotation;
			p?.kids.Remove(this);
			p = parent;
			p?.kids.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				var q = p is null ? Vector3.one : p.Lossy();
				ls = new Vector3(s.x / q.x, s.y / q.y, s.z / q.z);
			}
			go.Sync();
		}

		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		public Transform Find(string n)
		{
			var t = this;
			foreach (var s in n.Split('/')) if ((t = t.kids.Find(k => k.go._name == s)) is null) return null;
			return t;
		}
		[Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
		public Transform FindChild(string n) => Find(n);

		public Vector3 TransformPoint(Vector3 position)
		{
			var v = lp + lr * Vector3.Scale(ls, position);
			return p is null ? v : p.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			var v = Quaternion.Inverse(lr) * ((p is null ? position : p.InverseTransformPoint(position)) - lp);
			return new Vector3(v.x / ls.x, v.y / ls.y, v.z / ls.z);
		}
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public void Rotate(Vector3 eulers) => lr *= Quaternion.Euler(eulers);
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
		public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		/// <summary>
		/// anchoredPosition here is just localPosition's x and y, whatever the anchors, pivot or
		/// parent size; in Unity it is measured from the anchors' reference point.
		/// </summary>
		public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
		public Vector3 anchoredPosition3D { get => lp; set => lp = value; }
	}
}
