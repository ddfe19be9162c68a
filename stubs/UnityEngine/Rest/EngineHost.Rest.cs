// The engine host's part for the engine rest (not a Unity type): the screen, device, layer names and input that a
// real device would supply, the physics messages a simulation would send, and the reset of the rest's static state.
using System;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly bool restHooked = HookRest();

        static bool HookRest()
        {
            Resetting += () =>
            {
                EventSystems.EventSystem.current = null;
                Input.Reset();
                Physics.Reset();
                QualitySettings.Reset();
            };
            return true;
        }

        public static int ScreenWidth { get; set; } = 1920;

        public static int ScreenHeight { get; set; } = 1080;

        public static string DeviceModel { get; set; } = "";

        public static int SystemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);

        public static int ProcessorCount { get; set; } = Environment.ProcessorCount;

        public static string GraphicsDeviceName { get; set; } = "Null Device";

        public static Rendering.GraphicsDeviceType GraphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Null;

        public static string GraphicsDeviceVersion { get; set; } = "NULL 1.0 [1.0]";

        public static int GraphicsMemorySize { get; set; }

        // The project's layer names (LayerMask.NameToLayer and GetMask read them).
        public static void SetLayerName(int layer, string name) { LayerMask.names[layer] = name; }

        public static Vector3 MousePosition { get { return Input.mousePosition; } set { Input.mousePosition = value; } }

        public static void SetMouseButton(int button, bool down) { Input.Set(button, down); }

        public static void SetKey(KeyCode key, bool down) { Input.Set(key, down); }

        public static void SetTouches(params Touch[] touches) { Input.touchList = (Touch[])touches.Clone(); }

        // Sends OnTriggerEnter/OnTriggerStay/OnTriggerExit to both sides, each told of the other collider.
        public static void SendTrigger(string message, Collider a, Collider b)
        {
            SendPhysics(a, message, b);
            SendPhysics(b, message, a);
        }

        // Sends OnCollisionEnter/OnCollisionStay/OnCollisionExit to both sides, each told of the other and one contact.
        public static void SendCollision(string message, Collider a, Collider b, Vector3 point, Vector3 normal)
        {
            SendPhysics(a, message, new Collision(b, new[] { new ContactPoint { point = point, normal = normal } }));
            SendPhysics(b, message, new Collision(a, new[] { new ContactPoint { point = point, normal = -normal } }));
        }

        // Keeps the events for system.GetCollisionEvents(other) and sends OnParticleCollision to the system's object
        // (told of the other object) and to the other object (told of the system's), as Unity's simulation would.
        public static void SendParticleCollision(ParticleSystem system, GameObject other, params ParticleCollisionEvent[] events)
        {
            system.collisionEvents[other] = (ParticleCollisionEvent[])events.Clone();
            system.gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
            other.SendMessage("OnParticleCollision", system.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        // To the collider's object and, as in Unity, to its rigidbody's object when that is another one.
        static void SendPhysics(Collider self, string message, object arg)
        {
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
