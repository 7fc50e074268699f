/*
 * Gives typed access to shader properties by name or property ID, using per-shader metadata assets
 * to read, write and reset material and property-block values. ShaderInfo assets are loaded from
 * Resources under ResourcesPath into a static registry keyed by shader name on the first lookup.
 * Each asset turns its serialized PropertyInfo rows into Property subclasses chosen by Context the
 * first time they are needed, and indexes them by Shader.PropertyToID. The typed Get, Set and
 * Reset methods call the matching Material or MaterialPropertyBlock API, and the Bool and Enum
 * variants also switch shader keywords on materials. The extension methods at the end chain Find,
 * the ID indexer and a type check, returning a fallback when any step fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Enumerating an asset yields its properties in the order of prop_infos, building the caches
    /// on first use.
    /// </summary>
    public class ShaderInfo : ScriptableObject, IEnumerable<ShaderInfo.Property>
    {
        #region Fields
        
        /// <summary>
        /// Serialized name used both as the registry key and as the argument to Shader.Find.
        /// </summary>
        [SerializeField]
        private string shader_name;
        /// <summary>
        /// Not serialized; filled on demand by the shader property.
        /// </summary>
        private Shader _shader;
    
        /// <summary>
        /// Serialized source rows, one per shader property; LoadProperties reads every entry.
        /// </summary>
        [SerializeField] private PropertyInfo[] prop_infos;
    
        /// <summary>
        /// Keeps prop_infos order for enumeration.
        /// </summary>
        private List<Property> properties_list;
        /// <summary>
        /// Keyed by Shader.PropertyToID of the property name for the indexers; built in the same
        /// pass as properties_list, so both are null until the first load.
        /// </summary>
        private Dictionary<int, Property> properties_dict;
    
        /// <summary>
        /// Shared by all instances and null until the first registry access.
        /// </summary>
        private static Dictionary<string, ShaderInfo> _shader_infos;

        /// <summary>
        /// Folder inside Resources that LoadShaderInfos searches for assets.
        /// </summary>
        public const string ResourcesPath = "ShaderInfos/";
    
        #endregion
        #region Properties

        public string ShaderName
        {
            get => shader_name;
            private set => shader_name = value;
        }
        
        public Shader shader
        {
            get
            {
                // Unity's null comparison also treats a destroyed shader as null, and a failed
                // Find leaves the field null, so the lookup is retried on each access until it
                // succeeds.
                if (_shader == null)
                {
                    _shader = Shader.Find(shader_name);
                }
                return _shader;
            }
        }
        
        /// <summary>
        /// Converts the name to its ID so both indexers share one lookup; an unknown name gives
        /// null.
        /// </summary>
        public Property this[string name] => this[Shader.PropertyToID(name)];
        
        public Property this[int nameID]
        {
            get
            {
                // The first indexed access builds both caches from prop_infos.
                if (properties_dict == null)
                {
                    LoadProperties();
                }
            
                Property property;
                // Returns null rather than throwing for an ID the asset does not describe; the
                // extension methods rely on this and treat null as a failed lookup.
                if (!properties_dict.TryGetValue(nameID, out property))
                {
                    return null;
                }
                return property;
            }
        }

        #endregion
        #region Interfaces

        public IEnumerator<Property> GetEnumerator()
        {
            if (properties_list == null)
            {
                LoadProperties();
            }
            return properties_list.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds exactly one Property per PropertyInfo and replaces both caches with new
        /// collections. The subclass follows Context, not ValueType; for example a Toggle row whose
        /// valueType is Float still becomes a BoolProperty, and a Range row becomes a
        /// FloatProperty.
        /// </summary>
        private void LoadProperties()
        {
            properties_list = new List<Property>();
            properties_dict = new Dictionary<int, Property>();
            for (var i = 0; i < prop_infos.Length; i++)
            {
                var prop = prop_infos[i];
                string name = prop.name;
                string description = prop.description;
                string value = prop.value;
                string meta = prop.meta;
                ValueType valueType = prop.valueType;
                Context context = prop.context;
                Flags flags = prop.flags;

                Property new_prop = null;

                switch (prop.context)
                {
                case Context.Int: 
                    new_prop = new IntProperty(name, description, value, meta, valueType, context, flags);
                    break;

                case Context.Float:
                case Context.Range:
                case Context.PowerSlider:
                    new_prop = new FloatProperty(name, description, value, meta, valueType, context, flags);
                    break;

                case Context.Vector:
                    new_prop = new VectorProperty(name, description, value, meta, valueType, context, flags);
                    break;

                case Context.Color:
                    new_prop = new ColorProperty(name, description, value, meta, valueType, context, flags);
                    break;

                case Context.Toggle:
                    new_prop = new BoolProperty(name, description, value, meta, valueType, context, flags);
                    break;

                case Context.Enum:
                case Context.KeywordEnum:
                    new_prop = new EnumProperty(name, description, value, meta, valueType, context, flags);
                    break;

                // Every texture context, Tex2D through TexUnknown, lands here.
                default:
                    new_prop = new TextureProperty(name, description, value, meta, valueType, context, flags);
                    break;
                }

                properties_list.Add(new_prop);
                // With two rows of the same name, both stay in the list but the later one replaces
                // the earlier in the dictionary.
                properties_dict[Shader.PropertyToID(new_prop.name)] = new_prop;
            }

            // prop_infos is kept: it is the serialized data, and the caches are rebuilt from it
            // whenever they are reset, as a script reload does.
        }

        #endregion
        #region Operators

        /// <summary>
        /// Null-safe; goes through the shader property, so the shader is resolved on demand.
        /// </summary>
        public static explicit operator Shader(ShaderInfo shader_info)
        {
            return shader_info == null ? null : shader_info.shader;
        }
        
        public static explicit operator ShaderInfo(Shader shader)
        {
            // The negated Unity object check sends null and destroyed shaders to null; otherwise
            // the result is the registered asset for the shader's name, or null if none is
            // registered.
            return !shader ? null : Find(shader.name);
        }

        #endregion
        #region Static Methods

        /// <summary>
        /// The first static lookup builds the registry.
        /// </summary>
        private static Dictionary<string, ShaderInfo> shader_infos
        {
            get
            {
                if (_shader_infos == null)
                {
                    LoadShaderInfos();
                }
                return _shader_infos;
            }
        }
        
        /// <summary>
        /// Replaces the whole registry. Assets whose ShaderName does not resolve through
        /// Shader.Find are left out, so Find returns null for them. If two assets name the same
        /// shader, the one enumerated later wins.
        /// </summary>
        private static void LoadShaderInfos()
        {
            _shader_infos = new Dictionary<string, ShaderInfo>();
            var shaderInfos = Resources.LoadAll<ShaderInfo>(ResourcesPath);
            foreach (var shader_info in shaderInfos)
            {
                if (Shader.Find(shader_info.ShaderName))
                {
                    _shader_infos[shader_info.ShaderName] = shader_info;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the registry unconditionally, so assets or shaders that have become available
        /// since the first load are picked up.
        /// </summary>
        public static void Refresh()
        {
            LoadShaderInfos();
        }

        /// <summary>
        /// A null name makes the dictionary lookup throw ArgumentNullException; any name without a
        /// registered asset gives null.
        /// </summary>
        public static ShaderInfo Find(string name)
        {
            ShaderInfo info;
            if (!shader_infos.TryGetValue(name, out info))
            {
                return null;
            }
            return info;
        }
        
        /// <summary>
        /// Deferred iterator: the registry is loaded when enumeration starts, not when All is
        /// called.
        /// </summary>
        public static IEnumerable<ShaderInfo> All()
        {
            foreach (var shader_info in shader_infos.Values)
            {
                yield return shader_info;
            }
        }

        /// <summary>
        /// Reading Count also triggers the first registry load.
        /// </summary>
        public static int Count => shader_infos.Count;

        public static string LastUpdated { get; private set; }

        #endregion
        #region Subclasses

        /// <summary>
        /// One serialized row; each subclass constructor interprets the value and meta strings in
        /// its own way.
        /// </summary>
        [Serializable]
        private class PropertyInfo
        {
            public string name;
            public string description;
            public string value;
            public string meta;
            public ValueType valueType;
            public Context context;
            public Flags flags;
        }
        
        /// <summary>
        /// Stored on each property as given; it does not affect which subclass is built.
        /// </summary>
        public enum ValueType
        {
            Float, Int, Vector, Color, Matrix, Texture
        }
        
        /// <summary>
        /// Selects the Property subclass in LoadProperties and, within a subclass, how meta is
        /// read.
        /// </summary>
        public enum Context
        {
            Float, Int, Toggle, Enum, KeywordEnum, Range, PowerSlider, Vector, Color,
            Tex2D, Tex3D, TexCube, TexRect, TexAny, TexUnknown
        }
        
        /// <summary>
        /// Each value is a distinct power of two, so several can be combined with bitwise OR.
        /// </summary>
        public enum Flags
        {
            None = 0,
            Hidden = 1,
            PerRenderer = 2,
            NoScaleOffset = 4,
            NormalMap = 8,
            HDR = 16,
            Gamma = 32
        }
        
        /// <summary>
        /// All members are set by the subclass constructors. id is Shader.PropertyToID(name), and
        /// drawer holds the raw meta string only in the contexts where meta is not parsed for other
        /// data.
        /// </summary>
        public abstract class Property
        {
            #region Properties

            public int id { get; protected set; }
            
            public string name { get; protected set; }
            public string description { get; protected set; }
            public string drawer { get; protected set; }

            public ValueType valueType { get; protected set; }
            public Context context { get; protected set; }
            public Flags flags { get; protected set; }
            
            #endregion
        }

        /// <summary>
        /// Built for Context.Int rows; the default value is parsed from the value string with 0 as
        /// the fallback.
        /// </summary>
        public class IntProperty : Property
        {
            #region Properties

            public int value { get; private set; }

            #endregion
            #region Constructors

            public IntProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                value = StringUtils.ParseInt(v, 0);

                // LoadProperties only builds this class for Context.Int, so meta always becomes
                // the drawer here.
                switch (context)
                {
                case Context.Int:
                    drawer = m;
                    break;
                }
            }

            #endregion
            #region Methods

            public int Get(Material mat)
            {
                return mat.GetInt(id);
            }
            
            public void Set(Material mat, int v)
            {
                mat.SetInt(id, v);
            }
            
            public void Reset(Material mat)
            {
                mat.SetInt(id, value);
            }

            public int Get(MaterialPropertyBlock block)
            {
                // The block stores the value as a float; the cast truncates toward zero, so 2.9
                // reads as 2.
                return (int) block.GetFloat(id);
            }
            
            public void Set(MaterialPropertyBlock block, int v)
            {
                block.SetFloat(id, v);
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetFloat(id, value);
            }
            
            #endregion
        }
        
        /// <summary>
        /// Built for Float, Range and PowerSlider rows. The default value is parsed with 0 as the
        /// fallback.
        /// </summary>
        public class FloatProperty : Property
        {
            #region Properties

            public float value { get; private set; }
            public float min { get; private set; }
            public float max { get; private set; }
            public float power { get; private set; }
            
            #endregion
            #region Constructors

            public FloatProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                value = StringUtils.ParseFloat(v, 0.0f);

                // These defaults make Clamp a no-op unless meta supplies limits.
                min = float.MinValue;
                max = float.MaxValue;
                power = 1.0f;

                // Float keeps meta as the drawer. Range and PowerSlider read meta as
                // "min,max,power"; for example "0,1,2" gives min 0, max 1 and power 2, while "0,1"
                // leaves power at 1. A part that fails to parse keeps the preceding default,
                // because that default is passed as the fallback.
                switch (context)
                {
                case Context.Float:
                    drawer = m;
                    break;

                default:
                    if (string.IsNullOrEmpty(m)) break;

                    var meta_parts = m.Split(',');
                    if (meta_parts.Length > 0) min = StringUtils.ParseFloat(meta_parts[0], min);
                    if (meta_parts.Length > 1) max = StringUtils.ParseFloat(meta_parts[1], max);
                    if (meta_parts.Length > 2) power = StringUtils.ParseFloat(meta_parts[2], power);
                    break;
                }
            }

            #endregion
            #region Methods

            /// <summary>
            /// Only Range and PowerSlider are clamped; power plays no part in clamping.
            /// </summary>
            float Clamp(float v)
            {
                switch (context)
                {
                case Context.Range: case Context.PowerSlider:
                    return Mathf.Clamp(v, min, max);

                default: return v;
                }
            }

            public float Get(Material mat)
            {
                return mat.GetFloat(id);
            }
            
            public void Set(Material mat, float v)
            {
                mat.SetFloat(id, Clamp(v));
            }
            
            /// <summary>
            /// Writes the parsed default directly, without going through Clamp.
            /// </summary>
            public void Reset(Material mat)
            {
                mat.SetFloat(id, value);
            }

            public float Get(MaterialPropertyBlock block)
            {
                return block.GetFloat(id);
            }
            
            public void Set(MaterialPropertyBlock block, float v)
            {
                block.SetFloat(id, Clamp(v));
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetFloat(id, value);
            }
            
            #endregion
        }
        
        /// <summary>
        /// The default is (0,0,0,1). Missing parts keep those defaults, so "1,2" gives (1,2,0,1);
        /// parts beyond the fourth are ignored; a part that fails to parse becomes 0, even for w.
        /// </summary>
        public class VectorProperty : Property
        {
            #region Properties

            public Vector4 value { get; private set; }
            
            #endregion
            #region Constructors

            public VectorProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                value = new Vector4(0, 0, 0, 1);

                if (!string.IsNullOrEmpty(v))
             {
                    var value_parts = v.Split(',');
                    Vector4 vector = value;
                    if (value_parts.Length > 0) vector.x = StringUtils.ParseFloat(value_parts[0], 0.0f);
                    if (value_parts.Length > 1) vector.y = StringUtils.ParseFloat(value_parts[1], 0.0f);
                    if (value_parts.Length > 2) vector.z = StringUtils.ParseFloat(value_parts[2], 0.0f);
                    if (value_parts.Length > 3) vector.w = StringUtils.ParseFloat(value_parts[3], 0.0f);
                    value = vector;
                }

                // Meta is stored as the drawer only for Context.Vector.
                switch (context)
                {
                case Context.Vector:
                    drawer = m;
                    break;
                }
            }

            #endregion
            #region Methods

            public Vector4 Get(Material mat)
            {
                return mat.GetVector(id);
            }
            
            public void Set(Material mat, Vector4 v)
            {
                mat.SetVector(id, v);
            }
            
            public void Reset(Material mat)
            {
                mat.SetVector(id, value);
            }

            public Vector4 Get(MaterialPropertyBlock block)
            {
                return block.GetVector(id);
            }
            
            public void Set(MaterialPropertyBlock block, Vector4 v)
            {
                block.SetVector(id, v);
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetVector(id, value);
            }
            
            #endregion
        }

        /// <summary>
        /// Parsed like VectorProperty into r, g, b, a; for example "1,0.5" gives (1,0.5,0,1)
        /// because missing channels keep the opaque black default.
        /// </summary>
        public class ColorProperty : Property
        {
            #region Properties

            public Color value { get; private set; }
            
            #endregion
            #region Constructors

            public ColorProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                value = new Color(0, 0, 0, 1);

                if (!string.IsNullOrEmpty(v))
             {
                    var value_parts = v.Split(',');
                    Color color = value;
                    if (value_parts.Length > 0) color.r = StringUtils.ParseFloat(value_parts[0], 0.0f);
                    if (value_parts.Length > 1) color.g = StringUtils.ParseFloat(value_parts[1], 0.0f);
                    if (value_parts.Length > 2) color.b = StringUtils.ParseFloat(value_parts[2], 0.0f);
                    if (value_parts.Length > 3) color.a = StringUtils.ParseFloat(value_parts[3], 0.0f);
                    value = color;
                }

                switch (context)
                {
                case Context.Color:
                    drawer = m;
                    break;
                }
            }

            #endregion
            #region Methods

            public Color Get(Material mat)
            {
                return mat.GetColor(id);
            }
            
            public void Set(Material mat, Color v)
            {
                mat.SetColor(id, v);
            }
            
            public void Reset(Material mat)
            {
                mat.SetColor(id, value);
            }

            public Color Get(MaterialPropertyBlock block)
            {
                // Reads the value as a Vector4, which Unity converts implicitly to Color, mapping
                // x, y, z, w to r, g, b, a.
                return block.GetVector(id);
            }
            
            public void Set(MaterialPropertyBlock block, Color v)
            {
                block.SetColor(id, v);
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetColor(id, value);
            }
            
            #endregion
        }
        
        /// <summary>
        /// The value string is kept as given and is never applied to a material or block; meta
        /// always becomes the drawer.
        /// </summary>
        public class TextureProperty : Property
        {
            #region Properties

            public string value { get; private set; }

            #endregion
            #region Constructors

            public TextureProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                value = v;
                drawer = m;
            }

            #endregion
            #region Methods

            public Texture Get(Material mat)
            {
                return mat.GetTexture(id);
            }
            
            public void Set(Material mat, Texture v)
            {
                mat.SetTexture(id, v);
            }
            
            public void Reset(Material mat)
            {
                // Reset clears the texture slot to null instead of using the value string.
                mat.SetTexture(id, null);
            }

            public Texture Get(MaterialPropertyBlock block)
            {
                return block.GetTexture(id);
            }
            
            public void Set(MaterialPropertyBlock block, Texture v)
            {
                block.SetTexture(id, v);
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetTexture(id, null);
            }

            #endregion
        }

        /// <summary>
        /// The toggle is stored as a float, and anything above 0.001 counts as on.
        /// </summary>
        public class BoolProperty : Property
        {
            #region Properties

            public bool value { get; private set; }
            public string keyword { get; private set; }

            #endregion
            #region Constructors

            public BoolProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                // For example "1" gives true, while "0" or an unparseable string gives false
                // through the 0 fallback.
                value = StringUtils.ParseFloat(v, 0) > 0.001f;
                // With no meta the keyword is derived from the name; for example "_Glow" becomes
                // "_GLOW_ON".
                keyword = string.IsNullOrEmpty(m) ? name.ToUpper() + "_ON" : m;
            }

            #endregion
            #region Methods

            /// <summary>
            /// Only materials have keywords switched here.
            /// </summary>
            void SetKeyword(Material mat, bool v)
            {
                if (v)
                {
                    mat.EnableKeyword(keyword);
                }
                else
                {
                    mat.DisableKeyword(keyword);
                }
            }

            public bool Get(Material mat)
            {
                return mat.GetFloat(id) > 0.001f;
            }
            
            public void Set(Material mat, bool v)
            {
                // The float and the keyword are written together so the shader variant matches the
                // stored toggle.
                mat.SetFloat(id, v ? 1 : 0);
                SetKeyword(mat, v);
            }
            
            public void Reset(Material mat)
            {
                mat.SetFloat(id, value ? 1 : 0);
                SetKeyword(mat, value);
            }

            public bool Get(MaterialPropertyBlock block)
            {
                return block.GetFloat(id) > 0.001f;
            }
            
            public void Set(MaterialPropertyBlock block, bool v)
            {
                // Only the float is written for a property block; no keyword changes.
                block.SetFloat(id, v ? 1 : 0);
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetFloat(id, value ? 1 : 0);
            }

            #endregion
        }

        /// <summary>
        /// Built for Enum and KeywordEnum rows; items holds the allowed name/value pairs and
        /// valueName holds the name of the default value.
        /// </summary>
        public class EnumProperty : Property
        {
            #region Properties

            public int value { get; private set; }
            public string valueName { get; private set; }
            public IList<EnumItem> items { get; private set; }

            #endregion
            #region Constructors

            public EnumProperty(string n, string d, string v, string m, ValueType t, Context c, Flags f)
            {
                name = n;
                description = d;
                valueType = t;
                context = c;
                flags = f;

                id = Shader.PropertyToID(n);
                // Parsed as a float and then cast, so "2.0" gives 2 and "2.7" gives 2.
                value = (int) StringUtils.ParseFloat(v, 0);

                var m_parts = m.Split(',');
                var item_list = new List<EnumItem>();
                switch (context)
                {
                case Context.Enum:
                    // A single meta part is treated as a type name; ReflectionUtils.FindType is
                    // asked for an enum type, and that enum's fields become items sorted by value.
                    // If no type is found, items stays empty.
                    if (m_parts.Length < 2)
                    {
                        var et = ReflectionUtils.FindType(m_parts[0], (wt) => wt.IsEnum, false);
                        if (et != null)
                        {
                            var list = new List<KeyValuePair<string, int>>(ReflectionUtils.IterEnumFields(et));
                            list.Sort((kvA, kvB) => kvA.Value.CompareTo(kvB.Value));
                            foreach (var kvp in list)
                            {
                                item_list.Add(new EnumItem
                                {
                                    name = kvp.Key,
                                    value = kvp.Value
                                });
                            }
                        }
                    }
                    else
                    {
                        // Two or more parts are read as name,value pairs, and an odd trailing name
                        // is dropped; for example "Off,0,On,1,Extra" gives len 4, so only Off=0
                        // and On=1 are added.
                        int len = m_parts.Length - m_parts.Length % 2;
                        for (int i = 0; i < len; i += 2)
                        {
                            item_list.Add(new EnumItem
                            {
                                name = m_parts[i],
                                value = (int)StringUtils.ParseFloat(m_parts[i + 1], 0)
                            });
                        }
                    }
                    break;

                default:
                    // For KeywordEnum, items are numbered by position and each gets a keyword; for
                    // example name "_Mode" with meta "Fast,Slow" gives _MODE_FAST=0 and
                    // _MODE_SLOW=1.
                    var rootKeyword = name.ToUpper() + "_";
                    for (int i = 0; i < m_parts.Length; ++i)
                    {
                        item_list.Add(new EnumItem
                        {
                            name = m_parts[i],
                            value = i,
                            keyword = rootKeyword + m_parts[i].ToUpper()
                        });
                    }
                    break;
                }

                // The first item whose value equals the default sets valueName; valueName stays
                // null if no item matches.
                for (int i = 0; i < item_list.Count; ++i)
                {
                    if (value == item_list[i].value)
                    {
                        valueName = item_list[i].name;
                        break;
                    }
                }

                // Exposed read-only so callers cannot change the list that the indexers and
                // SetKeyword search.
                items = item_list.AsReadOnly();
            }

            #endregion
            #region Indexers

            /// <summary>
            /// Linear search returning the first item with that name, or -1 if there is none.
            /// </summary>
            public int this[string item_name]
            {
                get
                {
                    for (int i = 0; i < items.Count; ++i)
                    {
                        var item = items[i];
                        if (item.name == item_name)
                        {
                            return item.value;
                        }
                    }
                    return -1;
                }
            }

            /// <summary>
            /// Linear search returning the first item with that value, or null if there is none.
            /// </summary>
            public string this[int item_value]
            {
                get
                {
                    for (int i = 0; i < items.Count; ++i)
                    {
                        var item = items[i];
                        if (item.value == item_value)
                        {
                            return item.name;
                        }
                    }
                    return null;
                }
            }

            #endregion
            #region Methods

            void SetKeyword(Material mat, int v)
            {
                // Only KeywordEnum switches keywords. The item matching v is enabled and every
                // other item's keyword is disabled, so at most one item's keyword stays on; a
                // value with no matching item disables them all.
                switch (context)
                {
                case Context.KeywordEnum:
                    for (int i = 0; i < items.Count; ++i)
                    {
                        var item = items[i];
                        if (item.value == v)
                        {
                            mat.EnableKeyword(item.keyword);
                        }
                        else
                        {
                            mat.DisableKeyword(item.keyword);
                        }
                    }
                    break;
                }
            }

            public int Get(Material mat)
            {
                return (int) mat.GetFloat(id);
            }
            
            public void Set(Material mat, int v)
            {
                mat.SetFloat(id, v);
                SetKeyword(mat, v);
            }
            
            public void Reset(Material mat)
            {
                mat.SetFloat(id, value);
                SetKeyword(mat, value);
            }

            public int Get(MaterialPropertyBlock block)
            {
                return (int) block.GetFloat(id);
            }
            
            public void Set(MaterialPropertyBlock block, int v)
            {
                block.SetFloat(id, v);
            }
            
            public void Reset(MaterialPropertyBlock block)
            {
                block.SetFloat(id, value);
            }

            public string GetName(Material mat)
            {
                // Truncates the stored float and maps it back to an item name, giving null if no
                // item has that value.
                return this[(int) mat.GetFloat(id)];
            }
            
            public void SetName(Material mat, string n)
            {
                // An unknown name gives -1, which is written as is and, for KeywordEnum, disables
                // every item keyword.
                var v = this[n];
                mat.SetFloat(id, v);
                SetKeyword(mat, v);
            }

            public string GetName(MaterialPropertyBlock block)
            {
                return this[(int) block.GetFloat(id)];
            }
            
            public void SetName(MaterialPropertyBlock block, string n)
            {
                var v = this[n];
                // Only the float is written for a property block; no keyword changes.
                block.SetFloat(id, v);
            }

            #endregion
        }

        /// <summary>
        /// keyword is set only for KeywordEnum items; Enum items leave it null.
        /// </summary>
        public struct EnumItem
        {
            public string name;
            public string keyword;
            public int value;
        }

        #endregion
    }
    
    /// <summary>
    /// Each method resolves the material's shader to its registered ShaderInfo and the property ID
    /// to a property of the expected subclass. If the shader is missing, has no asset, or the
    /// property is absent or of another kind, getters return a fallback (false, -1 or null) and
    /// setters do nothing. The string overloads only convert the name with Shader.PropertyToID and
    /// forward.
    /// </summary>
    internal static class ShaderInfo_MaterialExtensions
    {
        #region Bool

        public static bool GetBool(this Material mat, string name)
        {
            return GetBool(mat, Shader.PropertyToID(name));
        }

        public static void SetBool(this Material mat, string name, bool value)
        {
            SetBool(mat, Shader.PropertyToID(name), value);
        }

        public static bool GetBool(this Material mat, int nameID)
        {
            // The Unity object check also catches a destroyed shader.
            if (!mat.shader) return false;

            var si = ShaderInfo.Find(mat.shader.name);
            if (si == null) return false;

            // A property that exists but is not a toggle fails the cast and is handled the same as
            // a missing one.
            var bp = si[nameID] as ShaderInfo.BoolProperty;
            if (bp == null) return false;

            return bp.Get(mat);
        }

        public static void SetBool(this Material mat, int nameID, bool value)
        {
            if (!mat.shader) return;

            var si = ShaderInfo.Find(mat.shader.name);
            if (si == null) return;

            var bp = si[nameID] as ShaderInfo.BoolProperty;
            if (bp == null) return;

            bp.Set(mat, value);
        }

        #endregion
        #region Enum

        public static int GetEnum(this Material mat, string name)
        {
            return GetEnum(mat, Shader.PropertyToID(name));
        }

        public static void SetEnum(this Material mat, string name, int value)
        {
            SetEnum(mat, Shader.PropertyToID(name), value);
        }

        public static int GetEnum(this Material mat, int nameID)
        {
            // Returns -1 when the shader, its asset or an enum property cannot be found.
            if (!mat.shader) return -1;

            var si = ShaderInfo.Find(mat.shader.name);
            if (si == null) return -1;

            var ep = si[nameID] as ShaderInfo.EnumProperty;
            if (ep == null) return -1;

            return ep.Get(mat);
        }

        public static void SetEnum(this Material mat, int nameID, int value)
        {
            if (!mat.shader) return;

            var si = ShaderInfo.Find(mat.shader.name);
            if (si == null) return;

            var ep = si[nameID] as ShaderInfo.EnumProperty;
            if (ep == null) return;

            // Goes through EnumProperty.Set, so KeywordEnum keywords are updated along with the
            // float.
            ep.Set(mat, value);
        }
        #endregion
        #region EnumName

        public static string GetEnumName(this Material mat, string name)
        {
            return GetEnumName(mat, Shader.PropertyToID(name));
        }

        public static void SetEnumName(this Material mat, string name, string value)
        {
            SetEnumName(mat, Shader.PropertyToID(name), value);
        }

        public static string GetEnumName(this Material mat, int nameID)
        {
            // Returns null when the shader, its asset or an enum property cannot be found.
            if (!mat.shader) return null;

            var si = ShaderInfo.Find(mat.shader.name);
            if (si == null) return null;

            var ep = si[nameID] as ShaderInfo.EnumProperty;
            if (ep == null) return null;

            return ep.GetName(mat);
        }

        public static void SetEnumName(this Material mat, int nameID, string value)
        {
            if (!mat.shader) return;

            var si = ShaderInfo.Find(mat.shader.name);
            if (si == null) return;

            var ep = si[nameID] as ShaderInfo.EnumProperty;
            if (ep == null) return;

            // Forwards to SetName, so an unknown item name is written as -1.
            ep.SetName(mat, value);
        }
        #endregion
    }
}
