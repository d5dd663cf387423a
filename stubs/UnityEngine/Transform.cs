// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The place of a GameObject in the hierarchy, with its local and world pose.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        public bool hasChanged { get; set; }

        public Transform parent
        {
            get { return this.parentTransform; }
            set { this.SetParent(value, true); }
        }

        public Transform root
        {
            get { return this.parentTransform == null ? this : this.parentTransform.root; }
        }

        public int childCount
        {
            get { return this.children.Count; }
        }

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return this.children.ToArray().GetEnumerator();
        }

        /// <summary>Moves this object under newParent (null: a root); keeps the world pose if asked.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == this.parentTransform)
                return;
            Vector3 pos = this.position;
            Quaternion rot = this.rotation;
            bool wasActive = this.gameObject.activeInHierarchy;
            if (this.parentTransform != null)
                this.parentTransform.children.Remove(this);
            this.parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            // Only position and rotation are restored here; Unity's SetParent with
            // worldPositionStays also adjusts the local scale so the world scale stays the same,
            // while this stub keeps the old localScale.
            if (worldPositionStays)
            {
                this.position = pos;
                this.rotation = rot;
            }
            bool nowActive = this.gameObject.activeInHierarchy;
            if (wasActive != nowActive)
                this.gameObject.PropagateActive(nowActive);
            this.hasChanged = true;
        }

        /// <summary>The child with that name, or the descendant at a path "a/b".</summary>
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        /// <summary>The old name of Find.</summary>
        public Transform FindChild(string name)
        {
            return this.Find(name);
        }

        public Vector3 localPosition
        {
            get { return this.localPos; }
            set { this.localPos = value; this.hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return this.localRot; }
            set { this.localRot = value; this.hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return this.localScl; }
            set { this.localScl = value; this.hasChanged = true; }
        }

        public Vector3 position
        {
            get { return this.parentTransform == null ? this.localPos : this.parentTransform.TransformPoint(this.localPos); }
            set { this.localPosition = this.parentTransform == null ? value : this.parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return this.parentTransform == null ? this.localRot : this.parentTransform.rotation * this.localRot; }
            set { this.localRotation = this.parentTransform == null ? value : Inverse(this.parentTransform.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return this.rotation * Vector3.forward; }
        }

        public Vector3 up
        {
            get { return this.rotation * Vector3.up; }
        }

        public Vector3 right
        {
            get { return this.rotation * Vector3.right; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 scaled = new Vector3(point.x * this.localScl.x, point.y * this.localScl.y, point.z * this.localScl.z);
            Vector3 inParent = this.localPos + this.localRot * scaled;
            return this.parentTransform == null ? inParent : this.parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = this.parentTransform == null ? point : this.parentTransform.InverseTransformPoint(point);
            Vector3 v = Inverse(this.localRot) * (inParent - this.localPos);
            return new Vector3(v.x / this.localScl.x, v.y / this.localScl.y, v.z / this.localScl.z);
        }

        private static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(this.localPos, this.localRot, this.localScl);
                return this.parentTransform == null ? local : this.parentTransform.localToWorldMatrix * local;
            }
        }
    }
}
