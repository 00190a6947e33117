using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Echo.Networking
{
    /// <summary>
    /// Custom yield instruction that is used to keep track of all kinds of operations.
    /// </summary>
    public class ContentLoadOperation : CustomYieldInstruction
    {
        /// <summary>
        /// Whether the operation has already finished.
        /// </summary>
        public bool IsDone { get; private set; }
        /// <summary>
        /// Overall fraction from 0 to 1. keepWaiting below is false before Start and after a
        /// failure, so a coroutine resumes then while IsDone is still false.
        /// </summary>
        public float PercentageComplete { get; private set; }
        /// <summary> Whether the operation should keep waiting in a coroutine. </summary>
        public override bool keepWaiting => _activeOperation != null;
        public int OperationsCompleted { get; private set; }
        public int OperationsAdded { get; private set; }

        /// <summary> Called when the total percentage of completion has changed. </summary>
        public event Action<float> PercentageChanged;
        /// <summary> Called when a new operation has been started. </summary>
        public event Action<string> OperationChanged;
        /// <summary> Called when the status of the current operation has changed. </summary>
        public event Action<string> OperationStatusChanged;
        /// <summary> Called when the current operation has failed. </summary>
        public event Action<string> Failed;
        /// <summary> Called when all operations in the queue are finished. </summary>
        public event Action Finished;
        
        private readonly Queue<OperationBase> _operationQueue = new Queue<OperationBase>();
        private OperationBase _activeOperation;
        private LocalizedStringTable _stringTable;

        /// <summary>
        /// Attempts to add a operation to the coroutine operation queue.
        /// </summary>
        public void AddOperation(OperationBase operation)
        {
            _operationQueue.Enqueue(operation);
            OperationsAdded++;
        }

        /// <summary>
        /// Starts the first operation in the queue.
        /// </summary>
        public void Start()
        {
            // Errors are logged rather than thrown, and a second Start while running is ignored.
            if (_activeOperation == null)
            {
                if (_operationQueue.TryDequeue(out OperationBase operation))
                {
                    StartOperation(operation);
                }
                else
                {
                    Debug.LogError("Cannot start while the operation queue is empty.");
                }
            }
            else
            {
                Debug.LogError("Cannot start while the operation is already active.");
            }
        }

        public void Localize(LocalizedStringTable table)
        {
            _stringTable = table;
        }

        /// <summary>
        /// Start a given operation.
        /// </summary>
        private void StartOperation(OperationBase operation)
        {
            _activeOperation = operation;
            // Localize comes before Start because OperationBase.Start uses the table to decide
            // whether to wait for it to load.
            _activeOperation.Localize(_stringTable);
            
            // Need only the initialized event here since the table should already be loaded at this point.
            _activeOperation.Initialized += () =>
            {
                // Initialized fires just before the first sub-operation starts, so subscribing
                // here still catches its first StatusChanged.
                SubscribeToActiveOperationEvents();
                OperationChanged?.Invoke(_activeOperation.OperationName);
            };
            _activeOperation.Start();
        }

        private void OnOperationFinished()
        {
            OperationsCompleted++;

            if (_operationQueue.Count > 0)
            {
                // Unsubscribe while _activeOperation still points at the finished operation,
                // because StartOperation replaces it next.
                UnSubscribeFromActiveOperationEvents();
                
                OperationBase operation = _operationQueue.Dequeue();
                StartOperation(operation);
            }
            else
            {
                _activeOperation = null;
                IsDone = true;
                Finished?.Invoke();
            }
        }

        private void OnOperationStatusChanged(string newStatus)
        {
            OperationStatusChanged?.Invoke(newStatus);
        }

        private void OnOperationPercentageChanged(float newPercentage)
        {
            // Finished operations count as whole and the active one by its own fraction. With 1 of
            // 4 done and the current one at 0.5, this gives (1 + 0.5) / 4 = 0.375.
            PercentageComplete = (OperationsCompleted + newPercentage) / OperationsAdded;
            PercentageChanged?.Invoke(PercentageComplete);
        }

        private void OnOperationFailed(string reason)
        {
            // Dropping the queue stops later operations. OperationsCompleted and IsDone are left
            // unchanged.
            _activeOperation = null;
            _operationQueue.Clear();
            Failed?.Invoke(reason);
        }
        
        private void SubscribeToActiveOperationEvents()
        {
            _activeOperation.Finished += OnOperationFinished;
            _activeOperation.StatusChanged += OnOperationStatusChanged;
            _activeOperation.PercentageChanged += OnOperationPercentageChanged;
            _activeOperation.Failed += OnOperationFailed;
        }

        private void UnSubscribeFromActiveOperationEvents()
        {
            _activeOperation.Finished -= OnOperationFinished;
            _activeOperation.StatusChanged -= OnOperationStatusChanged;
            _activeOperation.PercentageChanged -= OnOperationPercentageChanged;
            _activeOperation.Failed -= OnOperationFailed;
        }
    }
}
