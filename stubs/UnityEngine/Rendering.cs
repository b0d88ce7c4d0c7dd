// Stand-in for the Unity engine: not the engine. Materials, renderers, particles and sound; nothing is drawn,
// and sound is the clip's name written to the console (the stand-in's speaker).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        // A property is there once it has been set.
        public bool HasProperty(string name) => colors.ContainsKey(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : Color.black;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public class ParticleSystem : Component
    {
        public float duration { get; set; } = 1;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play() => Speaker(clip);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Speaker(clip);

        static void Speaker(AudioClip clip)
        {
            if (clip != null)
                Console.WriteLine("sound: " + clip.name);
        }
    }
}
