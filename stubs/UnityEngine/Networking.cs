// Stand-in for the Unity engine: UnityEngine.Networking (UNet). This process is the server with full authority.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// Always true in this stub, so code guarded by it always runs. In UNet it is true only
        /// while a server is running.
        /// </summary>
        public static bool active => true;

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            return NetworkIdentity.Find(netId.Value);
        }
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;

        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;

        public override bool Equals(object obj) => obj is NetworkInstanceId other && other.Value == Value;

        public override int GetHashCode() => (int)Value;

        public override string ToString() => Value.ToString();
    }

    // netId is unique per instance, assigned on Awake or first read.
    public sealed class NetworkIdentity : MonoBehaviour
    {
        private static uint lastId;
        private static readonly Dictionary<uint, NetworkIdentity> live = new Dictionary<uint, NetworkIdentity>();
        private uint id;

        public NetworkInstanceId netId
        {
            get
            {
                if (id == 0)
                {
                    // Ids are counted up from 1 inside this process the first time netId is read.
                    // In UNet, netId stays zero until the server spawns the object and assigns
                    // one.
                    id = ++lastId;
                    live[id] = this;
                }
                return new NetworkInstanceId(id);
            }
        }

        internal static GameObject Find(uint value)
        {
            return value != 0 && live.TryGetValue(value, out NetworkIdentity identity) && identity ? identity.gameObject : null;
        }

        private void Awake()
        {
            _ = netId;
        }

        private void OnDestroy()
        {
            live.Remove(id);
        }
    }

    /// <summary>
    /// isLocalPlayer is a plain settable property here, while UNet's is read-only.
    /// </summary>
    public class NetworkBehaviour : MonoBehaviour
    {
        // The host marks its local player's objects.
        public bool isLocalPlayer { get; set; }

        public NetworkInstanceId netId
        {
            get
            {
                NetworkIdentity identity = GetComponent<NetworkIdentity>();
                return identity ? identity.netId : default;
            }
        }
    }

    public class NetworkWriter
    {
        internal readonly List<byte> bytes = new List<byte>();

        public int Position => bytes.Count;

        public byte[] ToArray() => bytes.ToArray();

        public void Write(byte value) => bytes.Add(value);

        public void Write(bool value) => bytes.Add(value ? (byte)1 : (byte)0);

        public void Write(int value) => bytes.AddRange(System.BitConverter.GetBytes(value));

        public void Write(uint value) => bytes.AddRange(System.BitConverter.GetBytes(value));

        public void Write(float value) => bytes.AddRange(System.BitConverter.GetBytes(value));

        public void Write(string value)
        {
            byte[] text = System.Text.Encoding.UTF8.GetBytes(value ?? "");
            Write(text.Length);
            bytes.AddRange(text);
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(NetworkInstanceId value) => Write(value.Value);

        public void Write(GameObject value)
        {
            NetworkIdentity identity = value ? value.GetComponent<NetworkIdentity>() : null;
            Write(identity ? identity.netId.Value : 0u);
        }
    }

    public class NetworkReader
    {
        private readonly byte[] bytes;
        private int position;

        public NetworkReader(byte[] buffer)
        {
            bytes = buffer;
        }

        public NetworkReader(NetworkWriter writer) : this(writer.ToArray())
        {
        }

        public int ReadInt32()
        {
            int v = System.BitConverter.ToInt32(bytes, position);
            position += 4;
            return v;
        }

        public uint ReadUInt32()
        {
            uint v = System.BitConverter.ToUInt32(bytes, position);
            position += 4;
            return v;
        }

        public float ReadSingle()
        {
            float v = System.BitConverter.ToSingle(bytes, position);
            position += 4;
            return v;
        }

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

        public GameObject ReadGameObject() => NetworkIdentity.Find(ReadUInt32());
    }
}
