// Stand-in for the Unity engine, not its code: a transform keeping world position, rotation and
// scale through a parent chain, written from src/'s calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentTransform;
        private Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>Setting it keeps the world position and rotation.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var (worldPosition, worldRotation) = (position, rotation);
                AttachTo(value);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null
                ? localPosition
                : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null
                ? value
                : Vector3.Scale(Quaternion.Inverse(parent.rotation) * (value - parent.position), Vector3.Inverse(parent.lossyScale));
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        /// <summary>The axis-aligned box of a unit cube at this position and lossy scale.</summary>
        internal Bounds box => new Bounds(position, lossyScale);

        /// <summary>A direct child by name, active or not; null when there is none.</summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);

        /// <summary>Moves in local space: along the directions this transform faces.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        /// <summary>Turns so that forward points at the target, with no roll.</summary>
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        internal void AttachTo(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        internal void CopyLocalTo(Transform other)
        {
            other.localPosition = localPosition;
            other.localRotation = localRotation;
            other.localScale = localScale;
        }
    }
}
