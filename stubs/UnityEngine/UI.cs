// Stand-in for the Unity engine's UI and media components: texts, images, buttons, toggles, textures, sounds and effects (nothing is drawn or heard).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum TextureFormat
    {
        RGBA32
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>
        /// Ignores rect and pivot, unlike Unity, which cuts the sprite from that rect of the
        /// texture around the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Pixels start white; a pixel outside the texture is not set, and a read outside is clamped to the edge.
    /// </summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(width * height, 0)];
            Array.Fill(pixels, Color.white);
        }

        /// <summary>
        /// Ignores format and mip chain, unlike Unity, which builds the texture to them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }

        /// <summary>
        /// Does nothing here, as pixels are read straight from the array; in Unity, SetPixel
        /// changes reach the GPU only on Apply.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Animation : Behaviour
    {
        public bool Play()
        {
            return true;
        }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission;
    }

    public class TrailRenderer : Component
    {
        public string sortingLayerName;
        public int sortingOrder;
    }

    public class GUISkin : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class RawImage : Behaviour
    {
        public Texture texture;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    /// <summary>
    /// Turning a toggle on in a group turns the group's other toggles off.
    /// </summary>
    public class Toggle : Behaviour
    {
        private bool on;
        private ToggleGroup toggleGroup;

        public bool isOn
        {
            get { return on; }
            set
            {
                on = value;
                if (value && toggleGroup != null)
                {
                    foreach (Toggle other in toggleGroup.toggles)
                    {
                        if (other != this)
                        {
                            other.on = false;
                        }
                    }
                }
            }
        }

        public ToggleGroup group
        {
            get { return toggleGroup; }
            // Setting null throws here, unlike Unity, which accepts null to take the toggle out of
            // its group.
            set
            {
                toggleGroup = value;
                value.toggles.Add(this);
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        [NonSerialized] internal List<Toggle> toggles = new List<Toggle>();

        public IEnumerable<Toggle> ActiveToggles()
        {
            return toggles.FindAll(t => t.isOn);
        }
    }
}
