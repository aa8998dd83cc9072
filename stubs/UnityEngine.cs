// Stand-in for the Unity engine (UnityEngine): the members that the game scripts call, each doing what
// Unity's does in the plainest way, and Engine, which runs the frames in place of the Unity player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class CreateAssetMenuAttribute : Attribute
{
    public string fileName { get; set; }
    public string menuName { get; set; }
}

public enum KeyCode
{
    Space = 32, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, F = 102, Q = 113, Mouse0 = 323
}

public enum CursorLockMode
{
    None, Locked
}

public enum FindObjectsSortMode
{
    None
}

/// <summary>
/// Unity overloads == so that a destroyed object equals null; this class does not, so destroyed
/// objects stay non-null and only the destroyed flag marks them.
/// </summary>
public class Object
{
    internal bool destroyed;

    public virtual string name { get; set; }

    // References into the original's hierarchy point at the clone's own parts.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var clones = new Dictionary<Object, Object>();
        GameObject clone = Clone(original, null, clones);
        foreach(KeyValuePair<Object, Object> pair in clones)
        {
            foreach(FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if(!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                object value = field.GetValue(pair.Key);
                field.SetValue(pair.Value, value is Object reference && clones.TryGetValue(reference, out Object cloned) ? cloned : value);
            }
        }
        clone.activeSelf = true;
        clone.transform.position = position;
        clone.transform.eulerAngles = rotation.eulerAngles;
        foreach(Component component in clones.Values.OfType<Component>())
        {
            if(component.gameObject.activeInHierarchy) Engine.Call(component, "Awake");
        }
        return clone;
    }

    static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> clones)
    {
        // The clone keeps the original's name; Unity adds "(Clone)" to it.
        var clone = new GameObject(original.name) { activeSelf = false };
        clones[original] = clone;
        clones[original.transform] = clone.transform;
        clone.transform.parent = parent;
        clone.transform.localPosition = original.transform.localPosition;
        clone.transform.localEulerAngles = original.transform.localEulerAngles;
        foreach(Component component in original.components.Skip(1))
        {
            clones[component] = clone.Add(component.GetType());
        }
        foreach(Transform child in original.transform.children)
        {
            Clone(child.gameObject, clone.transform, clones);
        }
        clone.activeSelf = original.activeSelf;
        return clone;
    }

    /// <summary>
    /// Destruction is immediate here; Unity waits until the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        obj.destroyed = true;
        if(obj is Component component)
        {
            component.gameObject.components.Remove(component);
            return;
        }
        var gameObject = (GameObject)obj;
        Engine.objects.Remove(gameObject);
        gameObject.components.ForEach(part => part.destroyed = true);
        foreach(Transform child in gameObject.transform.children)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Has an empty body here; in Unity it keeps the object when a new scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
    {
        return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        Engine.objects.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only sets the flag: unlike Unity, activating an object does not run Awake or OnEnable of its
    /// components.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

    internal Component Add(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        if(activeInHierarchy) Engine.Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
    internal bool started;

    public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
}

public class ScriptableObject : Object
{
}

public class Transform : Component
{
    public Transform parent { get; set; }
    internal Transform[] children => Engine.objects.Select(o => o.transform).Where(child => child.parent == this).ToArray();

    public Vector3 localPosition { get; set; }
    /// <summary>
    /// Returned exactly as set, negative or past 360 degrees included; Unity gives Euler angles in
    /// the range 0 to 360.
    /// </summary>
    public Vector3 localEulerAngles { get; set; }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Vector3 eulerAngles
    {
        // Sums the parent's and local Euler angles instead of composing the rotations as Unity
        // does; the two agree for a parent yawed about y and a child pitched about x.
        get => parent == null ? localEulerAngles : parent.eulerAngles + localEulerAngles;
        set => localEulerAngles = parent == null ? value : value - parent.eulerAngles;
    }

    public Quaternion rotation => Quaternion.Euler(eulerAngles.x, eulerAngles.y, eulerAngles.z);
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 InverseTransformVector(Vector3 vector) => Quaternion.Inverse(rotation) * vector;
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) => (this.x, this.y) = (x, y);

    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 down => new Vector2(0f, -1f);
    public float magnitude => (float)Math.Sqrt(Dot(this, this));
    public Vector2 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;

    public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => a * d;
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public float magnitude => (float)Math.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object other) => other is Vector3 vector && vector == this;
    public override int GetHashCode() => (x, y, z).GetHashCode();

    // A critically damped spring, solved exactly over one frame.
    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
    {
        float omega = 2f / smoothTime, decay = (float)Math.Exp(-omega * Time.deltaTime);
        Vector3 offset = current - target, drive = currentVelocity + offset * omega;
        currentVelocity = (currentVelocity - drive * (omega * Time.deltaTime)) * decay;
        return target + (offset + drive * Time.deltaTime) * decay;
    }
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    // Degrees about z, then x, then y.
    public static Quaternion Euler(float x, float y, float z) => Turn(0f, 1f, 0f, y) * Turn(1f, 0f, 0f, x) * Turn(0f, 0f, 1f, z);

    static Quaternion Turn(float axisX, float axisY, float axisZ, float degrees)
    {
        float sine = (float)Math.Sin(degrees * Math.PI / 360);
        return new Quaternion(axisX * sine, axisY * sine, axisZ * sine, (float)Math.Cos(degrees * Math.PI / 360));
    }

    public Vector3 eulerAngles => new Vector3(
        (float)Math.Asin(Math.Clamp(2f * (w * x - y * z), -1f, 1f)),
        (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y)),
        (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z))) * (float)(180 / Math.PI);

    public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
        Quaternion turned = rotation * new Quaternion(point.x, point.y, point.z, 0f) * Inverse(rotation);
        return new Vector3(turned.x, turned.y, turned.z);
    }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

public static class Random
{
    static readonly System.Random random = new System.Random();

    /// <summary>
    /// maxInclusive is never returned here, since NextDouble stays below 1; Unity's float Range can
    /// return it.
    /// </summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

public static class Time
{
    /// <summary>
    /// A fixed 0.02 s per frame, where Unity measures each frame's time.
    /// </summary>
    public static float deltaTime => 0.02f;
    public static float fixedDeltaTime => deltaTime;
    public static float time => Engine.frame * deltaTime;
}

// The keys held and the axes set by the host.
public static class Input
{
    public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    internal static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
    /// <summary>
    /// Returns the set value at once, with none of the smoothing Unity applies to keyboard axes,
    /// and GetAxisRaw gives the same.
    /// </summary>
    public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    public static float GetAxisRaw(string axisName) => GetAxis(axisName);
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// A sphere of radius around its transform's position.
public class Collider : Component
{
    public float radius = 0.5f;
}

public struct RaycastHit
{
    public Collider collider { get; internal set; }
}

public static class Physics
{
    // The nearest collider met within maxDistance; one that holds the origin is not hit.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        direction = direction.normalized;
        foreach(Collider collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
        {
            Vector3 toCenter = collider.transform.position - origin;
            float along = Vector3.Dot(toCenter, direction);
            float depth = collider.radius * collider.radius - Vector3.Dot(toCenter, toCenter) + along * along;
            if(toCenter.magnitude <= collider.radius || depth < 0f) continue;
            float distance = along - (float)Math.Sqrt(depth);
            if(distance < 0f || distance > maxDistance) continue;
            maxDistance = distance;
            hitInfo.collider = collider;
        }
        return hitInfo.collider != null;
    }
}

// Moves its transform and stops it on the floor, the plane y = 0.
public class CharacterController : Collider
{
    public bool isGrounded { get; private set; }
    public Vector3 velocity { get; private set; }

    public void Move(Vector3 motion)
    {
        Vector3 start = transform.position, end = start + motion;
        isGrounded = end.y <= 0f;
        if(isGrounded) end.y = 0f;
        transform.position = end;
        velocity = (end - start) * (1f / Time.deltaTime);
    }
}

public class Animator : Behaviour
{
    // The state last played, to be shown.
    public string state { get; private set; }

    public void Play(string stateName) => state = stateName;
}

public class Camera : Behaviour
{
}

public class AudioListener : Behaviour
{
}

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
}

public static class Application
{
    public static event Action quitting;

    /// <summary>
    /// Only raises quitting; the process runs on, unlike Unity, where the player then exits.
    /// </summary>
    public static void Quit() => quitting?.Invoke();
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

// Runs the frames in place of the Unity player: the host loads the scene, sets the Input and calls Step.
public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    static readonly List<(MonoBehaviour owner, IEnumerator routine, int frame)> waiting = new List<(MonoBehaviour, IEnumerator, int)>();
    internal static int frame;

    // Start, FixedUpdate and Update of the active behaviours, then the coroutines due.
    public static void Step()
    {
        frame++;
        MonoBehaviour[] behaviours = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
        foreach(MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.started))
        {
            behaviour.started = true;
            Call(behaviour, "Start");
        }
        // FixedUpdate runs exactly once per frame, where Unity runs it zero or more times as fixed
        // time builds up.
        foreach(string method in new[] { "FixedUpdate", "Update" })
        {
            foreach(MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, method);
            }
        }
        var due = waiting.Where(routine => routine.frame <= frame).ToList();
        waiting.RemoveAll(routine => routine.frame <= frame);
        foreach((MonoBehaviour owner, IEnumerator routine, int _) in due)
        {
            // A coroutine stops only when its owner is destroyed; Unity also stops it when the
            // owner's GameObject is deactivated.
            if(!owner.destroyed) Resume(owner, routine);
        }
        Input.heldLastFrame.Clear();
        Input.heldLastFrame.UnionWith(Input.held);
    }

    // Empties the world, to load the scene anew.
    public static void Clear()
    {
        objects.Clear();
        waiting.Clear();
        frame = 0;
        Input.held.Clear();
        Input.axes.Clear();
        Input.heldLastFrame.Clear();
        Cursor.lockState = CursorLockMode.None;
    }

    internal static void Call(Component component, string method)
    {
        if(component.destroyed) return;
        component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?
            .Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    internal static void Resume(MonoBehaviour owner, IEnumerator routine)
    {
        if(!routine.MoveNext()) return;
        int frames = routine.Current is WaitForSeconds wait ? (int)Math.Ceiling(wait.seconds / Time.deltaTime - 0.001) : 1;
        waiting.Add((owner, routine, frame + Math.Max(frames, 1)));
    }
}
