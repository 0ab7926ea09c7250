using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework.Audio;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// The game's one instance lives on a thread of its own, the thread that made its window and GL
    /// context, as Program.Main's thread does; tests hand their work to it and step it a frame at
    /// a time.
    /// </summary>
    public static class GameThread
    {
        private static readonly BlockingCollection<Action> s_work = new BlockingCollection<Action>();
        private static bool s_started;

        static GameThread()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in s_work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs the action on the game thread, after the game has started (its first frame runs
        /// Initialize), and rethrows what it throws.
        /// </summary>
        public static void Run(Action<TentacleUprisingMain> action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_work.Add(() =>
                {
                    try
                    {
                        TentacleUprisingMain game = TentacleUprisingMain.Instance;
                        if (!s_started)
                        {
                            s_started = true;
                            game.RunOneFrame();
                        }
                        action(game);
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// A UI set of ui.xml.
        /// </summary>
        public static UISet Set(TentacleUprisingMain game, string name)
        {
            return game.ResourceManager.GetUICollection("Content/Config/ui.xml").UISetMap[Handle.GetHandle(name)];
        }

        /// <summary>
        /// The cues of that name the audio engine has started and still holds, newest last:
        /// SoundManager keeps no handle of what PlaySound plays, and nothing updates the engine.
        /// </summary>
        public static List<Cue> Cues(TentacleUprisingMain game, string name)
        {
            object engine = typeof(SoundManager).GetField("m_audioEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.SoundManager);
            List<Cue> cues = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            return cues.Where(c => c.Name == name).ToList();
        }

        /// <summary>
        /// Steps the game the given number of frames: input, UI, executor, entities, collision
        /// and a drawn frame each.
        /// </summary>
        public static void Frames(TentacleUprisingMain game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                game.RunOneFrame();
            }
        }
    }
}
