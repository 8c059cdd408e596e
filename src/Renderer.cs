/*
 * Runs registered actions on every game tick, keyed by integer index. Adding an action resumes the
 * script; once every action is removed, the next tick pauses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;

namespace NewsHelicopter
{
    /// <summary>
    /// NoDefaultInstance keeps the script host from starting an instance by itself.
    /// </summary>
    [ScriptAttributes(NoDefaultInstance = true)]
    public class Renderer : Script
    {
        private readonly Dictionary<int, Action> ExecuteTick = new ();
        public Renderer()
        {
            Tick += OnTick;
            Interval = 0;
        }

        public void AddActionTick(int index, Action action)
        {
            // A duplicate index is ignored, keeping the first action.
            if (!ExecuteTick.ContainsKey(index))
            {
                ExecuteTick.Add(index, action);
                Resume();
            }
        }

        public void RemoveActionTick(int index)
        {
            if (ExecuteTick.ContainsKey(index))
            {
                ExecuteTick.Remove(index);
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (ExecuteTick.Count <= 0)
            {
                Pause();
                return;
            }

            // Iterates over a copy, so actions may add or remove entries mid-loop.
            foreach (var action in ExecuteTick.Values.ToList())
            {
                action.Invoke();
            }
        }
    }
}
