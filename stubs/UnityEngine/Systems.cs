// Stand-in for the Unity engine (not the engine itself): input, ray casts, layers, resources and the log.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>Set by the host, as the mouse would move it.</summary>
        public static Vector3 mousePosition;
    }

    public static class LayerMask
    {
        static List<string> s_lName = new List<string> { "Default" };

        /// <summary>The layer's number; a name not seen before gets the next one.</summary>
        public static int NameToLayer(string name)
        {
            if (!s_lName.Contains(name))
            {
                s_lName.Add(name);
            }
            return s_lName.IndexOf(name);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Hits the nearest level plane (at its object's height) of an active object on a layer of
        /// the mask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            bool found = false;
            foreach (GameObject go in GameObject.s_lScene)
            {
                if (!go.activeSelf || (layerMask & (1 << go.layer)) == 0 || ray.direction.y == 0)
                {
                    continue;
                }
                float t = (go.transform.position.y - ray.origin.y) / ray.direction.y;
                if (t >= 0 && t <= best)
                {
                    best = t;
                    found = true;
                    hitInfo.point = new Vector3(ray.origin.x + ray.direction.x * t, go.transform.position.y, ray.origin.z + ray.direction.z * t);
                    hitInfo.transform = go.transform;
                }
            }
            return found;
        }
    }

    /// <summary>There are no assets: every load gives a blank placeholder.</summary>
    public static class Resources
    {
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(Material))
            {
                Material m = new Material(Shader.Find(path));
                m.SetColor("_TintColor", new Color(1, 1, 1, 1));
                return m;
            }
            GameObject model = new GameObject(path);
            model.AddComponent<Animator>();
            model.AddComponent<SkinnedMeshRenderer>().materials = new Material[] { new Material(Shader.Find("TSM2/Base1")) };
            return model;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
