/*
 * Computes one world-space box enclosing every Renderer under one or more objects by encapsulating
 * their bounds. Each overload seeds the box from the first renderer found and grows it with the
 * rest. With no renderers, it returns a default Bounds at the origin with zero size.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public static class CollectiveWorldBounds
    {
        /// <summary>
        /// GetComponentsInChildren here includes the transform's own renderer and skips inactive
        /// objects.
        /// </summary>
        public static Bounds Calc(Transform transform) {
            Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();

            if(renderers.Length == 0)
                return new Bounds();

            // Seeding from a real renderer instead of an empty Bounds keeps the origin out of the
            // box unless a renderer reaches it.
            Bounds bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++) {

                bounds.Encapsulate(renderers [i].bounds);
            }

            return bounds;
        }

        public static Bounds Calc(GameObject go) => Calc(go.transform);

        public static Bounds Calc (IReadOnlyList<Transform> transforms)
        {
            // Finds the first transform that has any renderer to seed the box, then folds in every
            // renderer of the later transforms. Earlier transforms had none, so nothing is
            // skipped.
            for(int i = 0;i < transforms.Count;i++) {

                Renderer[] renderers = transforms[i].GetComponentsInChildren<Renderer>();

                if (renderers.Length != 0) {
                    Bounds bounds = renderers [0].bounds;

                    for (int m = 1; m < renderers.Length; m++) {
                        bounds.Encapsulate(renderers [m].bounds);
                    }

                    for (int q = i + 1; q < transforms.Count; q++) {
                        renderers = transforms [q].GetComponentsInChildren<Renderer> ();

                        for (int u = 0; u < renderers.Length; u++)
                            bounds.Encapsulate (renderers [u].bounds);
                    }

                    return bounds;
                }
            }

            return new Bounds();
        }

        /// <summary>
        /// Same algorithm for a list of components, searching under each component's GameObject.
        /// </summary>
        public static Bounds Calc (IReadOnlyList<MonoBehaviour> transforms)
        {
            for(int i = 0;i < transforms.Count;i++) {
                Renderer[] renderers = transforms [i].GetComponentsInChildren<Renderer> ();

                if (renderers.Length > 0) {
                    Bounds bounds = renderers [0].bounds;

                    for (int m = 1; m < renderers.Length; m++) {
                        bounds.Encapsulate(renderers [m].bounds);
                    }

                    for (int q = i + 1; q < transforms.Count; q++) {
                        renderers = transforms [q].GetComponentsInChildren<Renderer> ();

                        for (int u = 0; u < renderers.Length; u++)
                            bounds.Encapsulate (renderers [u].bounds);
                    }

                    return bounds;
                }
            }

            return new Bounds();
        }
    }
}
