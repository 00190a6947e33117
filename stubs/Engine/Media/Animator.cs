// Stand-in for UnityEngine.Animator (animation module): the parameters of its controller and the values set on them; nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Bool = 4,
        Trigger = 9
    }

    [Serializable]
    public class AnimatorControllerParameter
    {
        [SerializeField] private string m_Name = "";
        [SerializeField] private AnimatorControllerParameterType m_Type;

        public string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public AnimatorControllerParameterType type
        {
            get => m_Type;
            set => m_Type = value;
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] private List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        [SerializeField] private float m_Speed = 1f;
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public float speed
        {
            get => m_Speed;
            set => m_Speed = value;
        }

        public AnimatorControllerParameter[] parameters => m_Parameters.ToArray();

        /// <summary>The CRC-32 of the name, as Unity hashes it.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }

            return (int)~crc;
        }

        public void SetBool(string name, bool value) => SetValue(StringToHash(name), value, name);
        public void SetBool(int id, bool value) => SetValue(id, value, "Hash " + id);
        public void SetFloat(string name, float value) => SetValue(StringToHash(name), value, name);
        public void SetTrigger(int id) => SetValue(id, true, "Hash " + id);

        private void SetValue(int id, object value, string label)
        {
            if (m_Parameters.All(p => StringToHash(p.name) != id))
            {
                Debug.LogWarning($"Parameter '{label}' does not exist.");
                return;
            }

            _values[id] = value;
        }
    }
}
