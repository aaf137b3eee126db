// Stand-in for the rest of the vendored Facebook SDK, a sign-in service; compiled into the game assembly as the
// engine does. It gives the SDK its platform object through the loader and writes JSON; it signs nobody in.
using System;
using UnityEngine;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj) => System.Text.Json.JsonSerializer.Serialize(obj);
    }
}

namespace Facebook.Unity
{
    using Facebook.Unity.Canvas;

    public class LoginResult
    {
        public const string PermissionsKey = "permissions";
        public const string ExpirationTimestampKey = "expiration_timestamp";
        public const string AccessTokenKey = "access_token";
        public const string UserIdKey = "user_id";
    }

    internal static class Utilities
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long TotalSeconds(DateTime dateTime) =>
            (long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    /// <summary>A platform's Facebook implementation.</summary>
    public interface IFacebook { }

    public class FacebookGameObject : MonoBehaviour
    {
        public IFacebook Facebook { get; set; }
    }

    internal static class ComponentFactory
    {
        const string ObjectName = "FacebookSDK";

        public enum IfNotExist { AddNew, ReturnNull }

        /// <summary>Finds T on the SDK's one object, or adds it there.</summary>
        public static T GetComponent<T>(IfNotExist ifNotExist) where T : MonoBehaviour
        {
            var sdk = GameObject.Find(ObjectName) ?? new GameObject(ObjectName);
            var component = sdk.GetComponent<T>();
            if (component == null && ifNotExist == IfNotExist.AddNew)
            {
                component = sdk.AddComponent<T>();
            }
            return component;
        }
    }

    public static class FB
    {
        internal static IFacebook FacebookImpl { get; set; }

        public static bool IsInitialized => FacebookImpl != null;

        /// <summary>Adds the canvas loader, as the SDK does on the web canvas; it starts with the next frame.</summary>
        public static void Init() => ComponentFactory.GetComponent<CanvasFacebookLoader>(ComponentFactory.IfNotExist.AddNew);

        public abstract class CompiledFacebookLoader : MonoBehaviour
        {
            protected abstract FacebookGameObject FBGameObject { get; }

            public void Start() => FB.FacebookImpl = this.FBGameObject.Facebook;
        }
    }
}

namespace Facebook.Unity.Canvas
{
    public class CanvasFacebookGameObject : FacebookGameObject { }

    public class CanvasFacebook : IFacebook { }
}
