// Stand-in for Unity's static services: Debug, Screen, Input, Time, QualitySettings, Application and
// JsonUtility (which hands on to Newtonsoft.Json with Unity's rules: fields only, public or [SerializeField]).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public enum SystemLanguage
    {
        English, German, Spanish, French, Italian, Portuguese, Russian, Ukrainian, Unknown
    }

    public struct Touch { }

    public static class Debug
    {
        /// <summary>
        /// Messages go straight to standard error here, where Unity writes them to its console and
        /// player log.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        /// <summary>
        /// The safe area here always covers the whole screen, unlike Unity, which leaves out
        /// notches and system bars on devices that have them.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class Input
    {
        /// <summary>The keys the host holds down for this frame.</summary>
        public static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        public static int touchCount;

        public static bool GetKey(KeyCode key) => Pressed.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string persistentDataPath = System.IO.Path.GetTempPath();

        public static SystemLanguage systemLanguage
        {
            get
            {
                string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                string[] codes = { "en", "de", "es", "fr", "it", "pt", "ru", "uk" };
                int i = Array.IndexOf(codes, code);
                return i < 0 ? SystemLanguage.Unknown : (SystemLanguage)i;
            }
        }

        /// <summary>
        /// Quit here only sets a flag on Engine, where Unity closes the player.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, Formatting.None, settings);

        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
                => Engine.SerializedFields(objectType).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)
                    && !(f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return contract;
            }
        }
    }
}
