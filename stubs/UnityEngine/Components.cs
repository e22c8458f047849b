// Stand-in for Unity's built-in components, the renderer's resources, audio and physics. The
// renderer, the shaders and the art are not rebuilt: they are placeholders that keep what is set.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public int targetDisplay;

        /// <summary>
        /// The camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public class Light : Behaviour
    {
        public Color color;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
        public float pitch = 1f;

        /// <summary>
        /// Host side: how often Play was called.
        /// </summary>
        public int playCount;

        public void Play() => playCount++;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class Collision
    {
        public Collision(Collider collider)
        {
            this.collider = collider;
        }

        public Collider collider { get; }
    }

    /// <summary>
    /// Physics is not rebuilt: the host reports the hits.
    /// </summary>
    public static class Physics
    {
        /// <summary>
        /// Host side: body hit the collider other, so body's components get OnCollisionEnter.
        /// </summary>
        public static void ReportCollision(GameObject body, Collider other)
        {
            foreach (Component component in body.components.ToArray())
                PlayerLoop.Send(component, "OnCollisionEnter", new Collision(other));
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Texture2DArray : Texture
    {
    }

    public class RenderTexture : Texture
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
        }

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => properties[name] = value;
        public void SetMatrixArray(string name, Matrix4x4[] values) => properties[name] = values.Clone();
        public void SetBuffer(string name, ComputeBuffer value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;

        public float GetFloat(string name) => Get<float>(name);
        public int GetInt(string name) => Get<int>(name);
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public Matrix4x4[] GetMatrixArray(string name) => Get<Matrix4x4[]>(name);
        public ComputeBuffer GetBuffer(string name) => Get<ComputeBuffer>(name);

        private T Get<T>(string name) => properties.TryGetValue(name, out object value) ? (T)value : default;
    }

    /// <summary>
    /// Keeps its data as bytes, as the graphics card would.
    /// </summary>
    public class ComputeBuffer
    {
        private readonly byte[] data;

        public ComputeBuffer(int count, int stride)
        {
            data = new byte[count * stride];
        }

        public void SetData(Array values) => Copy(values, false);

        public void GetData(Array values) => Copy(values, true);

        // No GPU memory here: the garbage collector frees the bytes.
        public void Release()
        {
        }

        private void Copy(Array values, bool toValues)
        {
            GCHandle handle = GCHandle.Alloc(values, GCHandleType.Pinned);
            try
            {
                int length = Math.Min(data.Length, values.Length * Marshal.SizeOf(values.GetType().GetElementType()));
                if (toValues)
                    Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), length);
                else
                    Marshal.Copy(handle.AddrOfPinnedObject(), data, 0, length);
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public static class Graphics
    {
        // The renderer is not rebuilt: nothing is drawn.
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
        }
    }
}

// Only so that the scripts' using directives resolve; nothing in them is called.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum CullMode
    {
        Off
    }
}
