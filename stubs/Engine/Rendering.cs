// Stand-in for the engine's rendering objects: textures, sprites, materials, fonts and cameras only hold their values.
using System;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }

    public abstract class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        byte[] data;

        internal Texture2D() : this(1, 1) { }
        internal Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored; Unity keeps them on the texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        // Keeps the bytes; PNG and JPEG sizes are read from their headers. False for other data.
        public bool LoadImage(byte[] bytes)
        {
            if (!ImageSize(bytes, out int w, out int h)) return false;
            data = (byte[])bytes.Clone();
            width = w; height = h;
            return true;
        }

        /// <summary>
        /// Returns the bytes last given to LoadImage unchanged, even JPEG ones, or null before any
        /// load; Unity encodes the texture's pixels as PNG.
        /// </summary>
        public byte[] EncodeToPNG() { return data == null ? null : (byte[])data.Clone(); }

        static bool ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b == null || b.Length < 24) return false;
            if (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return true;
            }
            if (b[0] != 0xFF || b[1] != 0xD8) return false;
            for (int i = 2; i + 9 < b.Length;)
            {
                if (b[i] != 0xFF) return false;
                int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (b[i + 5] << 8) | b[i + 6];
                    w = (b[i + 7] << 8) | b[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }
    }

    public sealed class RenderTexture : Texture
    {
        internal RenderTexture() { }
        /// <summary>
        /// The arguments are ignored, so width and height stay 0; Unity's constructor gives the
        /// texture that size.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture != null ? texture.name : "" }; }
    }

    public class Material : Object
    {
        public Material() { }
    }

    public class Font : Object
    {
        public Material material;
    }

    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture;
    }
}
