// Stand-in for the Unity engine (UnityEngine), which can't run here: textures with mip chains,
// sampling and wrap modes, cubemaps, render textures that hold pixels, materials as property
// bags, and no shaders, with only the members that the library, the example and the tests
// call; see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// The texel at (_x, _y) of the top level, for Graphics.Blit.
        /// </summary>
        internal virtual Color Texel(int _x, int _y) => Color.clear;
    }

    /// <summary>
    /// Pixels per mip level, rows from the bottom: index = y * width + x. Every pixel read
    /// throws once the texture is no longer readable.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        Color[][] mips;
        bool readable = true;

        public Texture2D(int _width, int _height) : this(_width, _height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int _width, int _height, TextureFormat _textureFormat, bool _mipChain)
        {
            Allocate(_width, _height, _mipChain);
        }

        public int mipmapCount => mips.Length;

        /// <summary>
        /// Out-of-range coordinates wrap or clamp per wrapMode.
        /// </summary>
        public Color GetPixel(int _x, int _y)
        {
            CheckReadable();
            return Wrapped(_x, _y);
        }

        /// <summary>
        /// Bilinear between texel centres of the top level, addressed per wrapMode.
        /// </summary>
        public Color GetPixelBilinear(float _u, float _v)
        {
            CheckReadable();
            float x = _u * width - 0.5f;
            float y = _v * height - 0.5f;
            int x0 = (int)Math.Floor(x);
            int y0 = (int)Math.Floor(y);
            float tx = x - x0;
            float ty = y - y0;

            Color bottom = Color.Lerp(Wrapped(x0, y0), Wrapped(x0 + 1, y0), tx);
            Color top = Color.Lerp(Wrapped(x0, y0 + 1), Wrapped(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels() => GetPixels(0);

        public Color[] GetPixels(int _miplevel)
        {
            CheckReadable();
            return (Color[])mips[_miplevel].Clone();
        }

        public Color[] GetPixels(int _x, int _y, int _blockWidth, int _blockHeight)
        {
            CheckReadable();
            Color[] block = new Color[_blockWidth * _blockHeight];
            for (int y = 0; y < _blockHeight; y++)
            {
                Array.Copy(mips[0], (_y + y) * width + _x, block, y * _blockWidth, _blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] _colors)
        {
            if (_colors.Length != width * height)
            {
                throw new ArgumentException("SetPixels needs width * height colours.");
            }
            Array.Copy(_colors, mips[0], _colors.Length);
        }

        public void SetPixels(int _x, int _y, int _blockWidth, int _blockHeight, Color[] _colors)
        {
            for (int y = 0; y < _blockHeight; y++)
            {
                Array.Copy(_colors, y * _blockWidth, mips[0], (_y + y) * width + _x, _blockWidth);
            }
        }

        /// <summary>
        /// Only named by the procedural texture path, which never runs here.
        /// </summary>
        public void SetPixels32(Color32[] _colors)
        {
            throw new NotSupportedException("The stand-in has no procedural textures.");
        }

        /// <summary>
        /// Rebuilds every mip level from the one above it by averaging 2x2 blocks.
        /// </summary>
        public void Apply()
        {
            for (int level = 1; level < mips.Length; level++)
            {
                int sourceWidth = MipSide(width, level - 1);
                int sourceHeight = MipSide(height, level - 1);
                int levelWidth = MipSide(width, level);

                for (int i = 0; i < mips[level].Length; i++)
                {
                    int x = (i % levelWidth) * 2;
                    int y = (i / levelWidth) * 2;
                    int x1 = Math.Min(x + 1, sourceWidth - 1);
                    int y1 = Math.Min(y + 1, sourceHeight - 1);
                    Color[] source = mips[level - 1];

                    mips[level][i] = (source[y * sourceWidth + x] + source[y * sourceWidth + x1] + source[y1 * sourceWidth + x] + source[y1 * sourceWidth + x1]) / 4;
                }
            }
        }

        /// <summary>
        /// Host side: with _makeNoLongerReadable every later pixel read throws.
        /// </summary>
        public void Apply(bool _updateMipmaps, bool _makeNoLongerReadable)
        {
            if (_updateMipmaps)
            {
                Apply();
            }
            readable = readable && !_makeNoLongerReadable;
        }

        /// <summary>
        /// The pixels are lost; the mip chain is kept or not as before.
        /// </summary>
        public bool Resize(int _width, int _height)
        {
            Allocate(_width, _height, mips.Length > 1);
            return true;
        }

        public bool Resize(int _width, int _height, TextureFormat _format, bool _hasMipMap)
        {
            Allocate(_width, _height, _hasMipMap);
            return true;
        }

        /// <summary>
        /// Copies the block of RenderTexture.active to (_destX, _destY).
        /// </summary>
        public void ReadPixels(Rect _source, int _destX, int _destY)
        {
            ReadPixels(_source, _destX, _destY, false);
        }

        public void ReadPixels(Rect _source, int _destX, int _destY, bool _recalculateMipMaps)
        {
            RenderTexture active = RenderTexture.active;
            for (int y = 0; y < (int)_source.height; y++)
            {
                for (int x = 0; x < (int)_source.width; x++)
                {
                    mips[0][(_destY + y) * width + _destX + x] = active.pixels[((int)_source.y + y) * active.width + (int)_source.x + x];
                }
            }

            if (_recalculateMipMaps)
            {
                Apply();
            }
        }

        internal override Color Texel(int _x, int _y) => mips[0][_y * width + _x];

        internal override Object Clone()
        {
            Texture2D copy = (Texture2D)MemberwiseClone();
            copy.mips = Array.ConvertAll(mips, _level => (Color[])_level.Clone());
            return copy;
        }

        void Allocate(int _width, int _height, bool _mipChain)
        {
            width = _width;
            height = _height;

            int count = 1;
            for (int side = Math.Max(_width, _height); _mipChain && side > 1; side >>= 1)
            {
                count++;
            }

            mips = new Color[count][];
            for (int level = 0; level < count; level++)
            {
                mips[level] = new Color[MipSide(_width, level) * MipSide(_height, level)];
            }
        }

        Color Wrapped(int _x, int _y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                _x = Mathf.Clamp(_x, 0, width - 1);
                _y = Mathf.Clamp(_y, 0, height - 1);
            }
            else
            {
                _x = ((_x % width) + width) % width;
                _y = ((_y % height) + height) % height;
            }
            return mips[0][_y * width + _x];
        }

        void CheckReadable()
        {
            if (!readable)
            {
                throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            }
        }

        internal static int MipSide(int _side, int _level) => Math.Max(1, _side >> _level);
    }

    /// <summary>
    /// Six square faces, each with its own mip chain.
    /// </summary>
    public sealed class Cubemap : Texture
    {
        readonly Texture2D[] faces = new Texture2D[6];

        public Cubemap(int _width, TextureFormat _textureFormat, bool _mipChain)
        {
            width = height = _width;
            for (int i = 0; i < faces.Length; i++)
            {
                faces[i] = new Texture2D(_width, _width, _textureFormat, _mipChain);
            }
        }

        public int mipmapCount => faces[0].mipmapCount;

        public Color[] GetPixels(CubemapFace _face) => GetPixels(_face, 0);
        public Color[] GetPixels(CubemapFace _face, int _miplevel) => faces[(int)_face].GetPixels(_miplevel);

        public void SetPixels(Color[] _colors, CubemapFace _face)
        {
            faces[(int)_face].SetPixels(_colors);
        }

        public void Apply()
        {
            Apply(true, false);
        }

        /// <summary>
        /// Host side: with _makeNoLongerReadable every later pixel read throws.
        /// </summary>
        public void Apply(bool _updateMipmaps, bool _makeNoLongerReadable)
        {
            foreach (Texture2D face in faces)
            {
                face.Apply(_updateMipmaps, _makeNoLongerReadable);
            }
        }
    }

    /// <summary>
    /// Only named by the procedural texture path, which never runs here.
    /// </summary>
    public sealed class ProceduralTexture : Texture
    {
        public Color32[] GetPixels32(int _x, int _y, int _blockWidth, int _blockHeight)
        {
            throw new NotSupportedException("The stand-in has no procedural textures.");
        }
    }

    /// <summary>
    /// Holds pixels for ReadPixels; nothing draws into it but Camera.Render's clear and
    /// Graphics.Blit.
    /// </summary>
    public class RenderTexture : Texture
    {
        internal Color[] pixels;

        public RenderTexture(int _width, int _height, int _depth, RenderTextureFormat _format)
        {
            width = _width;
            height = _height;
            pixels = new Color[_width * _height];
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int _width, int _height) => GetTemporary(_width, _height, 0);
        public static RenderTexture GetTemporary(int _width, int _height, int _depthBuffer) => new RenderTexture(_width, _height, _depthBuffer, RenderTextureFormat.ARGB32);

        public static void ReleaseTemporary(RenderTexture _temp)
        {
        }

        public void Release()
        {
        }

        public void DiscardContents()
        {
        }

        internal override Color Texel(int _x, int _y) => pixels[_y * width + _x];
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies the source to the destination, nearest sample.
        /// </summary>
        public static void Blit(Texture _source, RenderTexture _dest)
        {
            for (int y = 0; y < _dest.height; y++)
            {
                for (int x = 0; x < _dest.width; x++)
                {
                    _dest.pixels[y * _dest.width + x] = _source.Texel(x * _source.width / _dest.width, y * _source.height / _dest.height);
                }
            }
        }

        /// <summary>
        /// No shader runs here, so the material is ignored.
        /// </summary>
        public static void Blit(Texture _source, RenderTexture _dest, Material _mat, int _pass)
        {
            Blit(_source, _dest);
        }
    }

    /// <summary>
    /// A property bag: a name is a property once something was set under it.
    /// </summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        public Material(Shader _shader)
        {
        }

        public bool HasProperty(string _name) => properties.ContainsKey(_name);
        public Color GetColor(string _name) => properties.TryGetValue(_name, out object value) && value is Color ? (Color)value : Color.clear;
        public Texture GetTexture(string _name) => properties.TryGetValue(_name, out object value) ? value as Texture : null;
        public Vector2 GetTextureScale(string _name) => textureScales.TryGetValue(_name, out Vector2 scale) ? scale : Vector2.one;
        public Vector2 GetTextureOffset(string _name) => textureOffsets.TryGetValue(_name, out Vector2 offset) ? offset : Vector2.zero;

        public void SetColor(string _name, Color _value)
        {
            properties[_name] = _value;
        }

        public void SetTexture(string _name, Texture _value)
        {
            properties[_name] = _value;
        }

        public void SetFloat(string _name, float _value)
        {
            properties[_name] = _value;
        }

        public void SetVector(string _name, Vector4 _value)
        {
            properties[_name] = _value;
        }

        public void SetTextureScale(string _name, Vector2 _value)
        {
            textureScales[_name] = _value;
        }

        public void SetTextureOffset(string _name, Vector2 _value)
        {
            textureOffsets[_name] = _value;
        }
    }

    /// <summary>
    /// Procedural materials are not supported here, so none is ever made.
    /// </summary>
    public sealed class ProceduralMaterial : Material
    {
        private ProceduralMaterial() : base(null)
        {
        }

        public static bool isSupported => false;
        public bool isReadable { get; set; }

        public void RebuildTexturesImmediately()
        {
        }

        public ProceduralTexture GetGeneratedTexture(string _textureName) => null;
    }

    /// <summary>
    /// There are no shaders: Find gives null for every name.
    /// </summary>
    public sealed class Shader : Object
    {
        public static Shader Find(string _name) => null;
    }
}
