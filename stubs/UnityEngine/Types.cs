// Stand-in for the Unity engine: values, maths, input, yields, assets and the device outputs,
// with only the members the game calls. Sounds, opened links and Android calls print a line.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Ceil(float f)
        {
            return (float)Math.Ceiling(f);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }
    }

    public static class Random
    {
        private static System.Random sRandom = new System.Random();

        public static void InitState(int seed)
        {
            sRandom = new System.Random(seed);
        }

        // min inclusive, max exclusive
        public static int Range(int min, int max)
        {
            return sRandom.Next(min, max);
        }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.sKeysDown.Contains(key);
        }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            Engine.Print("Opened link: " + url);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    // There is no network here: the download finishes at once with a blank texture
    public class WWW : YieldInstruction
    {
        public WWW(string url)
        {
            texture = new Texture2D(1, 1) { name = url };
        }

        public Texture2D texture { get; private set; }

        // Nothing is downloaded, so there is never an error
        public string error { get; private set; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored and only the texture's name is kept, whereas Unity
            // builds the sprite from that region of the texture.
            return new Sprite { name = texture.name };
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Engine.Print("Sound: " + clip.name);
        }
    }

    public class Canvas : Behaviour
    {
    }

    // Animations are not drawn here
    public class Animator : Behaviour
    {
        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string mName;

        public AndroidJavaObject(string name)
        {
            mName = name;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            // Prints the call, e.g. "Android: currentActivity.moveTaskToBack(True)", and returns
            // default(T), where Unity calls the Java method through JNI and returns its result.
            Engine.Print("Android: " + mName + "." + methodName + "(" + string.Join(", ", args) + ")");
            return default(T);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            // Ignores the class and returns an object named after the field, so its calls print as
            // "currentActivity.method", where Unity reads the Java static field.
            return (T)(object)new AndroidJavaObject(fieldName);
        }
    }
}
