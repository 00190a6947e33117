// Stand-in for Unity's coroutine types: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal int lastStepFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private float _progress;

        public bool isDone { get; private set; }
        public float progress
        {
            get => isDone ? 1f : _progress;
            internal set => _progress = value;
        }

        /// <summary>
        /// This is ignored here. In Unity, false holds a scene load at progress 0.9 with isDone
        /// false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Stand-in only: finishes the operation (on the engine's thread).</summary>
        public void SetDone() => isDone = true;
    }
}
