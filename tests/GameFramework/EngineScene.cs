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
    /// its own (the boot scene's own one once a game session has made it: the most recently awoken
    /// manager serves the whole game, and a second one would leave none serving when it ends).
    /// Frames last a tenth of a second while the scene is open.
    /// </summary>
    public sealed class EngineScene : IDisposable
    {
        public const float Frame = 0.1f;
        public readonly GameObject Managers;
        private readonly float _frameTime = EngineLoop.FrameTime;

        public EngineScene()
        {
            EngineLoop.FrameTime = Frame;
            Time.timeScale = 1f;
            // The manager's class is internal to the game; the scene names it, as the engine would.
            var manager = typeof(TweenBase).Assembly.GetType("Tornelia.Stone.TweensManager", true);
            if (UnityEngine.Object.FindObjectOfType(manager) == null)
            {
                Managers = new GameObject("TweensManager");
                Managers.AddComponent(manager);
            }
            EngineLoop.RunFrame();
        }

        public void Dispose()
        {
            if (Managers != null)
                UnityEngine.Object.DestroyImmediate(Managers);
            EngineLoop.FrameTime = _frameTime;
        }
    }
}
