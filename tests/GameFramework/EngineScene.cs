using System;
using Tornelia.Stone;
using UnityEngine;
using Xunit;

namespace GameFramework.Tests
{
    [CollectionDefinition("Framework engine frames", DisableParallelization = true)]
    public class EngineFramesCollection { }

    /// <summary>
    /// The scene objects the boot scene holds for the framework: the tweens manager, on an object of
    /// its own. Frames last a tenth of a second.
    /// </summary>
    public sealed class EngineScene : IDisposable
    {
        public const float Frame = 0.1f;
        public readonly GameObject Managers;

        public EngineScene()
        {
            EngineLoop.FrameTime = Frame;
            Time.timeScale = 1f;
            Managers = new GameObject("TweensManager");
            // The manager's class is internal to the game; the scene names it, as the engine would.
            Managers.AddComponent(typeof(TweenBase).Assembly.GetType("Tornelia.Stone.TweensManager", true));
            EngineLoop.RunFrame();
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(Managers);
        }
    }
}
