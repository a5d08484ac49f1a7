// Stand-in for UnityEngine's textures, sprites, renderers, camera, canvas, RectTransformUtility and Gizmos: state
// holders, nothing is drawn. A texture takes its size from a PNG header (ImageConversion.LoadImage) and keeps the PNG
// data, which ImageConversion.EncodeToPNG gives back; other image formats are refused. Camera and
// RectTransformUtility do the real screen-to-world ray and rectangle math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        internal byte[] png;

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Gives the texture the PNG data and its image size; returns false for other data.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || data.AsSpan(0, 8).SequenceEqual(signature) == false
                || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
            {
                return false;
            }
            tex.Resize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
            tex.png = data;
            return true;
        }

        /// <summary>The PNG data that the texture was loaded from.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.png;

        private static int ReadBigEndian(byte[] data, int offset) => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's lower-left corner, as Unity reports it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>A sprite on a region of the texture; the pivot is given normalized to the rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }
    }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;

        /// <summary>The mesh's bounds in local space; a renderer without a mesh stands for a unit cube.</summary>
        public Bounds localBounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);

        /// <summary>The world-space box around localBounds as the transform places it.</summary>
        public Bounds bounds
        {
            get
            {
                var local = localBounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        [field: SerializeField] public float widthMultiplier { get; set; } = 1f;
        [field: SerializeField] public bool emitting { get; set; } = true;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
    }

    /// <summary>A perspective camera over a screen of pixelWidth x pixelHeight (host-settable here; 1920 x 1080 by default).</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        /// <summary>The ray from the camera through a screen point (origin, unit direction), in world space.</summary>
        internal (Vector3 origin, Vector3 direction) ScreenRay(Vector2 screenPoint)
        {
            float aspect = pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            float nx = pixelWidth > 0 ? 2f * screenPoint.x / pixelWidth - 1f : 0f;
            float ny = pixelHeight > 0 ? 2f * screenPoint.y / pixelHeight - 1f : 0f;
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return (transform.position, (transform.rotation * new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f)).normalized);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether the screen point falls inside the rectangle. With no camera (a Screen Space - Overlay canvas)
        /// screen pixels are world units on the canvas plane; with a camera the point is cast as a ray onto the rect's plane.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        }

        /// <summary>The screen point in the rectangle's local space; false when the ray misses the rect's plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var (origin, direction) = cam == null
                ? (new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 100f), Vector3.forward)
                : cam.ScreenRay(screenPoint);
            var normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (distance < 0f)
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(origin + direction * distance);
            return true;
        }
    }

    /// <summary>Editor drawing aids: no-ops outside the editor.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
