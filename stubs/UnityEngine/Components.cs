// Stand-in for the Unity engine, not its code: the built-in components that src/ calls, written
// from those calls. Nothing is drawn and there is no physics beyond the trigger test in SceneLoop.
namespace UnityEngine
{
    public class Material
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>This renderer's own material; a copied renderer gets its own copy.</summary>
        public Material material { get; set; } = new Material();

        /// <summary>The box of a unit cube at the object's position and lossy scale.</summary>
        public Bounds bounds => transform.box;

        internal override Component CopyComponent()
        {
            var copy = (Renderer)base.CopyComponent();
            copy.material = new Material { color = material.color };
            return copy;
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    /// <summary>Its box is that of a unit cube at the object's position and lossy scale.</summary>
    public class BoxCollider : Collider
    {
    }

    public class Camera : Component
    {
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
    }
}
