// Stand-in for UnityEngine.Transform: a parent, children, and local values that give world values
// through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        Transform parent_;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parent_; set => SetParent(value, true); }
        public Transform root => parent_ == null ? this : parent_.root;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var (pos, rot) = (position, rotation);
            parent_?.children.Remove(this);
            parent_ = newParent;
            newParent?.children.Add(this);
            // Only position and rotation are kept, unlike Unity, which also changes localScale to
            // keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        Vector3 lossyScale => parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);

        public Vector3 position
        {
            get => parent_ == null ? localPosition : parent_.TransformPoint(localPosition);
            set => localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        internal void CopyFrom(Transform t) { localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale; }
    }
}
