// Stand-in for the Unity engine: objects, MonoBehaviour coroutines and the frame loop.
// Engine.RunFrame() runs one engine frame; the host calls it in its loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public class Object
    {
    }

    public class MonoBehaviour : Object
    {
        /// <summary>
        /// Runs the routine at once up to its first yield, as the engine does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.coroutines.RemoveAll(c => c.owner == this && c.routine == routine);
        }

        /// <summary>
        /// Stops the routines of this object made by the iterator method of that name.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            Engine.coroutines.RemoveAll(c => c.owner == this && c.routine.GetType().Name.StartsWith("<" + methodName + ">"));
        }

        public void StopAllCoroutines()
        {
            Engine.coroutines.RemoveAll(c => c.owner == this);
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>
    /// Waits real seconds.
    /// </summary>
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private double wakeAtSeconds;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        /// <summary>
        /// null waits one frame, WaitForSeconds its seconds, a WWW until it is done and a
        /// Coroutine until it ends.
        /// </summary>
        internal bool IsReady()
        {
            var www = waitingFor as WWW;
            if (www != null)
            {
                return www.isDone;
            }
            var other = waitingFor as Coroutine;
            if (other != null)
            {
                return other.done;
            }
            return Engine.Now >= wakeAtSeconds;
        }

        internal void Advance()
        {
            try
            {
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    var nested = top.Current as IEnumerator;
                    if (nested != null)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    waitingFor = top.Current;
                    var wait = waitingFor as WaitForSeconds;
                    wakeAtSeconds = wait != null ? Engine.Now + wait.seconds : 0;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            done = true;
            Engine.coroutines.Remove(this);
        }
    }

    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        internal static double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        /// <summary>
        /// One engine frame: every coroutine that was running when the frame began, and whose wait
        /// is over, runs to its next yield.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutines.Contains(coroutine) && coroutine.IsReady())
                {
                    coroutine.Advance();
                }
            }
            Input.EndFrame();
        }
    }
}
