// Stands in for the engine's social platform API (UnityEngine.Social and UnityEngine.SocialPlatforms):
// the local platform, where the user is never signed in; a sign-in attempt answers false.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
    }

    /// <summary>The platform with no service behind it.</summary>
    internal sealed class LocalPlatform : ISocialPlatform
    {
        private readonly LocalUser _user = new LocalUser();

        public ILocalUser localUser
        {
            get { return _user; }
        }

        public void ShowAchievementsUI() { }

        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public string id
            {
                get { return string.Empty; }
            }

            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                    callback(false);
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private static readonly ISocialPlatform Local = new LocalPlatform();

        /// <summary>The platform in use: the local one.</summary>
        public static ISocialPlatform Active
        {
            get { return Local; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}
