// Stand-in for UnityEngine's rendering classes (Camera, Shader, Material, renderers, Mesh, Sprite, Animator, ParticleSystem): data holders, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled Camera on an active object in the scene.</summary>
        public static Camera main => FindAnyObjectByType<Camera>();
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        internal readonly HashSet<int> Properties;

        /// <summary>Host entry: a shader that declares these properties (what Material.HasProperty answers).</summary>
        public Shader(string name, params string[] propertyNames)
        {
            this.name = name;
            Properties = new HashSet<int>(propertyNames.Select(PropertyToID));
        }

        /// <summary>The same id for the same name, for the life of the program.</summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public Shader shader { get; set; }

        public Material(Shader shader) => this.shader = shader;

        /// <summary>A copy of the source's shader and values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _colors = new Dictionary<int, Color>(source._colors);
            _floats = new Dictionary<int, float>(source._floats);
        }

        /// <summary>The "_Color" property.</summary>
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        /// <summary>Whether the shader declares the property; values can be set either way.</summary>
        public bool HasProperty(int nameID) => shader != null && shader.Properties.Contains(nameID);

        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out var c) ? c : default;
        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public float GetFloat(int nameID) => _floats.TryGetValue(nameID, out var f) ? f : 0f;
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;

        /// <summary>Nothing is drawn, so a keyword changes nothing.</summary>
        public void EnableKeyword(string keyword) { }
    }

    /// <summary>Per-renderer property overrides.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();

        public void SetColor(int nameID, Color value) => Colors[nameID] = value;
        public Color GetColor(int nameID) => Colors.TryGetValue(nameID, out var c) ? c : default;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] _materials = new Material[0];
        private readonly HashSet<Material> _instances = new HashSet<Material>();
        private readonly Dictionary<int, Dictionary<int, Color>> _blocks = new Dictionary<int, Dictionary<int, Color>>();

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }

        /// <summary>The first material, copied into this renderer's own instance on first access.</summary>
        public Material material
        {
            get
            {
                if (_materials.Length > 0) Own(0);
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>All materials, each copied into this renderer's own instance on first access.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++) Own(i);
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        private void Own(int index)
        {
            var m = _materials[index];
            if (m == null || _instances.Contains(m)) return;
            _materials[index] = new Material(m) { name = m.name + " (Instance)" };
            _instances.Add(_materials[index]);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

        /// <summary>Keeps a copy of the block for this material slot; null clears it.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) _blocks.Remove(materialIndex);
            else _blocks[materialIndex] = new Dictionary<int, Color>(properties.Colors);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => GetPropertyBlock(dest, -1);

        /// <summary>Fills dest with the values set for this material slot (empty when none).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            dest.Colors.Clear();
            if (_blocks.TryGetValue(materialIndex, out var colors))
                foreach (var pair in colors) dest.Colors[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Sprite : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    /// <summary>Geometry as TubeGenerator builds it: vertices, uv channels, one triangle list per submesh.</summary>
    public class Mesh : Object
    {
        private List<int[]> _submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => _submeshes.Count;
            set
            {
                while (_submeshes.Count < value) _submeshes.Add(new int[0]);
                if (_submeshes.Count > value) _submeshes.RemoveRange(value, _submeshes.Count - value);
            }
        }

        /// <summary>All submeshes' triangles in order.</summary>
        public int[] triangles => _submeshes.SelectMany(t => t).ToArray();

        public void SetTriangles(int[] triangles, int submesh) => _submeshes[submesh] = (int[])triangles.Clone();
        public int[] GetTriangles(int submesh) => (int[])_submeshes[submesh].Clone();

        public void Clear()
        {
            vertices = normals = new Vector3[0];
            uv = uv2 = uv3 = new Vector2[0];
            _submeshes = new List<int[]> { new int[0] };
            bounds = default;
        }

        /// <summary>Each vertex gets the normalized sum of its triangles' face normals, cross(b - a, c - a).</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var n = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]);
                sums[t[i]] += n;
                sums[t[i + 1]] += n;
                sums[t[i + 2]] += n;
            }
            normals = sums.Select(n => n.Normalized).ToArray();
        }

        public void RecalculateBounds() => bounds = Bounds.Around(vertices);
    }

    public class Animator : Behaviour
    {
        /// <summary>A stable hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        /// <summary>Nothing animates.</summary>
        public void SetTrigger(int id) { }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private MinMaxGradient _startColor = new MinMaxGradient(Color.white);

        /// <summary>A handle whose setters change this system, as Unity's module structs do.</summary>
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) => this.color = color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
