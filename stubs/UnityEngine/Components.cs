// Stand-in for the Unity engine: physics, audio, animation and rendering components. There is no
// contact detection and nothing is drawn or heard; art types are blank placeholders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Acceleration }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;

        // One physics step of 0.02 s.
        public void AddRelativeForce(Vector3 force, ForceMode mode) => velocity = velocity + transform.rotation * force * 0.02f;
        /// <summary>
        /// Like AddRelativeForce, this changes the velocity at once; Unity applies added force and
        /// torque during the next physics step.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => angularVelocity = angularVelocity + transform.rotation * torque * 0.02f;
    }

    public class Collider : Component { }

    public struct WheelFrictionCurve { public float stiffness; }

    public class WheelCollider : Collider
    {
        public WheelFrictionCurve sidewaysFriction;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public GameObject gameObject;
        public Collision(GameObject gameObject, Vector3 relativeVelocity) { this.gameObject = gameObject; this.relativeVelocity = relativeVelocity; }
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit
    {
        public Transform transform;
        public float distance;
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string name)
        {
            // Unknown names get new layers from 8 up here; Unity returns -1 for a layer that is
            // not defined.
            if (!layers.ContainsKey(name)) layers[name] = 8 + layers.Count - 1;
            return layers[name];
        }
    }

    public static class Physics
    {
        // Each active collider on a layer in the mask is a box of its transform's position and localScale.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction * (1 / direction.magnitude);
            foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Vector3 center = c.transform.position, half = c.transform.localScale * 0.5f;
                // A ray starting inside a box hits it at distance 0 here; Unity's Raycast does not
                // report a collider that contains the origin.
                float near = 0, far = maxDistance;
                float[] o = { origin.x - center.x, origin.y - center.y, origin.z - center.z }, v = { d.x, d.y, d.z }, h = { half.x, half.y, half.z };
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (System.Math.Abs(v[i]) < 1e-6f) { if (System.Math.Abs(o[i]) > h[i]) near = far + 1; continue; }
                    float t1 = (-h[i] - o[i]) / v[i], t2 = (h[i] - o[i]) / v[i];
                    near = System.Math.Max(near, System.Math.Min(t1, t2));
                    far = System.Math.Min(far, System.Math.Max(t1, t2));
                }
                if (near <= far && near < hitInfo.distance) hitInfo = new RaycastHit { transform = c.transform, distance = near };
            }
            return hitInfo.transform != null;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend, minDistance = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true for good here; in Unity it turns false when the clip finishes
        /// playing.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        string state;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public class Texture : Object { }
    public class Sprite : Object { }
    public class Flare : Object { }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }

    public class Light : Behaviour
    {
        public Flare flare;
    }
}
