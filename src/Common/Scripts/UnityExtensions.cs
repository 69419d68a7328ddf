/*
 * Camera helpers based on the combined renderer bounds of an object and its children.
 */
using UnityEngine;

namespace Common.Scripts
{
    public static class UnityExtensions
    {
        public static Bounds GetBoundsWithChildren(this GameObject gameObject)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            // With no renderers, it returns empty bounds at the origin. The first renderer is
            // always included, but later ones only if enabled.
            Bounds bounds = renderers.Length == 0 ? new Bounds() : renderers[0].bounds;
            for (int idx = 1; idx < renderers.Length; ++idx)
            {
                if (renderers[idx].enabled)
                {
                    bounds.Encapsulate(renderers[idx].bounds);
                }
            }
            return bounds;
        }

        public static void FocusOn(this Camera camera, GameObject focusedObject, float marginPercentage)
        {
            Bounds bounds = focusedObject.GetBoundsWithChildren();
            float largestFaceSize = bounds.extents.magnitude;
            // Places the camera far enough back that a sphere of the bounds' extent fits inside
            // half the field of view, scaled by the margin.
            float distanceFromObject = largestFaceSize * marginPercentage / Mathf.Sin(Mathf.Deg2Rad * camera.fieldOfView / 2);
            camera.transform.position = focusedObject.transform.position - Vector3.forward * distanceFromObject;
            // The near plane is set just in front of that sphere's near edge.
            camera.nearClipPlane = distanceFromObject - largestFaceSize;
        }
    }
}
