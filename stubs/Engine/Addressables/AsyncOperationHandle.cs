// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Addressables): operation handles that coroutines can yield, with status, result and download status.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        internal long TotalBytes;
        internal long DownloadedBytes;
        internal bool IsDone;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    /// <summary>The state behind the handles (stand-in only). Released operations make their old handles invalid.</summary>
    internal abstract class OperationBase
    {
        private readonly List<Delegate> _completed = new List<Delegate>();

        internal int version;
        internal AsyncOperationStatus status;
        internal Exception exception;
        internal float percent;
        internal long totalBytes;
        internal long downloadedBytes;
        internal bool autoRelease;

        internal bool IsDone => status != AsyncOperationStatus.None;

        internal void AddCompleted(Delegate callback, Action invokeNow)
        {
            if (IsDone)
            {
                invokeNow();
            }
            else
            {
                _completed.Add(callback);
            }
        }

        internal void RemoveCompleted(Delegate callback) => _completed.Remove(callback);

        protected void Finish(Exception failure)
        {
            exception = failure;
            percent = 1f;
            status = failure == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            if (failure != null)
            {
                Debug.LogError(failure.ToString());
            }

            foreach (Delegate callback in _completed.ToArray())
            {
                try
                {
                    Invoke(callback);
                }
                catch (Exception callbackException)
                {
                    Debug.LogException(callbackException);
                }
            }

            _completed.Clear();
            if (autoRelease)
            {
                Release();
            }
        }

        internal void Fail(string message) => Finish(new Exception(message));

        protected abstract void Invoke(Delegate callback);

        internal void Release() => version++;

        internal DownloadStatus GetDownloadStatus()
        {
            return new DownloadStatus { TotalBytes = totalBytes, DownloadedBytes = IsDone && status == AsyncOperationStatus.Succeeded ? totalBytes : downloadedBytes, IsDone = IsDone };
        }

        /// <summary>Steps a routine now and then once a frame until it ends; an exception fails the operation.</summary>
        internal void Run(IEnumerator routine)
        {
            bool Step()
            {
                try
                {
                    return !IsDone && routine.MoveNext();
                }
                catch (Exception failure)
                {
                    if (!IsDone)
                    {
                        Finish(failure);
                    }

                    return false;
                }
            }

            if (Step())
            {
                Engine.AddProcess(() => !Step());
            }
        }
    }

    internal sealed class Operation<TObject> : OperationBase
    {
        internal TObject result;

        internal void Succeed(TObject value)
        {
            result = value;
            Finish(null);
        }

        protected override void Invoke(Delegate callback)
        {
            switch (callback)
            {
                case Action<AsyncOperationHandle<TObject>> typed:
                    typed(new AsyncOperationHandle<TObject>(this));
                    break;
                case Action<AsyncOperationHandle> untyped:
                    untyped(new AsyncOperationHandle(this));
                    break;
            }
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly Operation<TObject> _operation;
        private readonly int _version;

        internal AsyncOperationHandle(Operation<TObject> operation)
        {
            _operation = operation;
            _version = operation.version;
        }

        internal Operation<TObject> Operation => IsValid() ? _operation : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => _operation != null && _operation.version == _version;
        public bool IsDone => !IsValid() || _operation.IsDone;
        public AsyncOperationStatus Status => Operation.status;
        public TObject Result => Operation.result;
        public Exception OperationException => Operation.exception;
        public float PercentComplete => Operation.IsDone ? 1f : Operation.percent;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationHandle<TObject> self = this;
                Operation.AddCompleted(value, () => value(self));
            }
            remove => Operation.RemoveCompleted(value);
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle._operation, handle._version);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset()
        {
        }
    }

    /// <summary>
    /// Unlike the untyped handle of Addressables, this one has no Result or PercentComplete.
    /// </summary>
    public struct AsyncOperationHandle : IEnumerator
    {
        private readonly OperationBase _operation;
        private readonly int _version;

        internal AsyncOperationHandle(OperationBase operation) : this(operation, operation.version)
        {
        }

        internal AsyncOperationHandle(OperationBase operation, int version)
        {
            _operation = operation;
            _version = version;
        }

        internal OperationBase Operation => IsValid() ? _operation : throw new Exception("Attempting to use an invalid operation handle");

        public bool IsValid() => _operation != null && _operation.version == _version;
        public bool IsDone => !IsValid() || _operation.IsDone;
        public AsyncOperationStatus Status => Operation.status;
        public Exception OperationException => Operation.exception;

        public DownloadStatus GetDownloadStatus() => Operation.GetDownloadStatus();

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset()
        {
        }
    }
}

namespace UnityEngine.ResourceManagement
{
    /// <summary>Stand-in for Addressables' ResourceManager: other stand-ins (Localization) make their handles with it.</summary>
    public class ResourceManager
    {
        public AsyncOperationHandle<TObject> CreateCompletedOperation<TObject>(TObject result, string errorMsg)
        {
            var operation = new Operation<TObject>();
            if (string.IsNullOrEmpty(errorMsg))
            {
                operation.Succeed(result);
            }
            else
            {
                operation.result = result;
                operation.Fail(errorMsg);
            }

            return new AsyncOperationHandle<TObject>(operation);
        }
    }
}
