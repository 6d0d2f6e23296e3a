// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the parent/child hierarchy with sibling
// order, and plain position, scale and size values (nothing is laid out or drawn).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        /// <summary>
        /// Only positions are summed up the parent chain. Unity also applies each parent's rotation
        /// and scale.
        /// </summary>
        public Vector3 position { get { return localPosition + (parent != null ? parent.position : Vector3.zero); } set { localPosition = value - (parent != null ? parent.position : Vector3.zero); } }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get; set; }
        /// <summary>
        /// Local and world angles are one value here and are kept apart from rotation. In Unity
        /// they differ under a rotated parent and follow rotation.
        /// </summary>
        public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        /// <summary>
        /// worldPositionStays is ignored and localPosition is kept, so the world position moves
        /// with the new parent. Unity with true keeps it.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            bool before = gameObject.activeInHierarchy;
            bool wasLive = gameObject.IsLive;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            Engine.HierarchyChanged(gameObject, wasLive, before);
        }

        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parent) if (t == p) return true; return false; }
        public int GetSiblingIndex() { return parent == null ? 0 : parent.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Mathf.Clamp(index, 0, parent.children.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void Translate(Vector3 translation) { localPosition += translation; }
        public void Rotate(Vector3 eulers) { eulerAngles += eulers; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMax { get; set; }
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var p = position;
            var r = rect;
            fourCornersArray[0] = new Vector3(p.x + r.xMin, p.y + r.yMin);
            fourCornersArray[1] = new Vector3(p.x + r.xMin, p.y + r.yMax);
            fourCornersArray[2] = new Vector3(p.x + r.xMax, p.y + r.yMax);
            fourCornersArray[3] = new Vector3(p.x + r.xMax, p.y + r.yMin);
        }
    }
}
