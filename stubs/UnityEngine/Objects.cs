// Stand-in for the Unity engine (not the engine itself): scene objects, their components and materials.
// Nothing is drawn; objects only keep the state that the game's scripts set and read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// This stub only acts on a GameObject, which leaves the scene list at once. Unity defers
        /// destruction to the end of the frame and also destroys a component that is passed in.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                GameObject.s_lScene.Remove(go);
            }
        }
    }

    public class GameObject : Object
    {
        /// <summary>Every object of the loaded scene, in creation order.</summary>
        internal static List<GameObject> s_lScene = new List<GameObject>();

        List<Component> m_lComponent = new List<Component>();
        bool m_bActive = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            s_lScene.Add(this);
        }

        public Transform transform { get { return (Transform)m_lComponent[0]; } }
        public bool activeSelf { get { return m_bActive; } }

        public void SetActive(bool value)
        {
            m_bActive = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            m_lComponent.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            T[] all = GetComponents<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (Component c in m_lComponent)
            {
                if (c is T)
                {
                    list.Add((T)c);
                }
            }
            return list.ToArray();
        }

        /// <summary>Objects here have no children, so this is the object's own components.</summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponents<T>();
        }

        /// <summary>The first active object of the scene with this name, or null.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in s_lScene)
            {
                if (go.activeSelf && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;
    }

    /// <summary>Looks straight down: screen (x, y) lies over world (x, z).</summary>
    public class Camera : Component
    {
        public Ray ScreenPointToRay(Vector3 screen)
        {
            return new Ray(new Vector3(screen.x, transform.position.y, screen.y), new Vector3(0, -1, 0));
        }
    }

    /// <summary>Nothing is animated: only the speed is kept.</summary>
    public class Animator : Component
    {
        public float speed = 1f;

        public void SetBool(string name, bool value)
        {
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
        }
    }

    public class Renderer : Component
    {
        public Material[] materials = new Material[0];
        /// <summary>
        /// This stub hands back the first shared material itself, while Unity's Renderer.material
        /// makes a copy owned by this renderer.
        /// </summary>
        public Material material { get { return materials[0]; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new shader with the asked-for name, while Unity's Shader.Find
        /// gives null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, Color> m_dicColor = new Dictionary<string, Color>();
        Dictionary<string, float> m_dicFloat = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public bool HasProperty(string name)
        {
            return m_dicColor.ContainsKey(name) || m_dicFloat.ContainsKey(name);
        }

        public Color GetColor(string name)
        {
            Color c;
            m_dicColor.TryGetValue(name, out c);
            return c;
        }

        public void SetColor(string name, Color value)
        {
            m_dicColor[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            m_dicFloat[name] = value;
        }
    }
}
