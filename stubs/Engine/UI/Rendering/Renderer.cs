// Stand-in for UnityEngine.Shader, Material, Renderer, MeshRenderer, SpriteRenderer and LineRenderer: values as set; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private Shader()
        {
        }

        /// <summary>Any name gives a shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Properties and keywords as set; one never set reads as its default (0, clear). Ints are kept as floats, as in Unity.</summary>
    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _keywords = new HashSet<string>(source._keywords);
        }

        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color value) ? value : default;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        private bool _ownsMaterial;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>As Unity: the first read gives this renderer its own copy of the material it was given.</summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    _ownsMaterial = true;
                }

                return m_Material;
            }
            set
            {
                m_Material = value;
                _ownsMaterial = false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

        /// <summary>Resizing keeps the positions that remain; new ones are zero.</summary>
        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public Vector3 GetPosition(int index) => m_Positions[index];

        /// <summary>Sets the first positions; positionCount does not change.</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
    }
}
