using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Echo.Networking
{
    /// <summary>
    /// Represents an operation with callbacks.
    /// Can be successfully ended, failed, or report percentage of completion.
    /// </summary>
    public abstract class OperationBase
    {
        public abstract string OperationName { get; }
        public event Action Initialized;
        /// <summary> Called when a new operation has successfully finished. </summary>
        public event Action Finished;
        /// <summary> Called when the status of the current operation has changed. </summary>
        public event Action<string> StatusChanged;
        /// <summary> Called when the percentage of the current operation has changed. </summary>
        public event Action<float> PercentageChanged;
        /// <summary> Called when the current operation has failed with a reason. </summary>
        public event Action<string> Failed;

        protected readonly UserInOrganization _user;
        private readonly Queue<KeyValuePair<string, Action>> _operationQueue;
        private readonly Dictionary<string, Action> _subOperations = new Dictionary<string, Action>();

        private int _operationCount;
        private string _currentSubOperationName;
        
        private LocalizedStringTable _localizedStringTable;
        private StringTable _loadedTable;

        protected OperationBase(UserInOrganization user)
        {
            _user = user;
            _operationQueue = new Queue<KeyValuePair<string, Action>>();
        }

        /// <summary>
        /// Starts the operation.
        /// </summary>
        public void Start()
        {
            // Without a table, setup runs right away. With one, setup waits for the table to load,
            // because sub-operation names come from GetLocalizedString, which reads the loaded
            // table.
            if (_localizedStringTable == null)
            {
                LoadSubOperations();
                EnqueueSubOperations();
                // Raised before the first sub-operation starts, so listeners that subscribe here
                // receive its events.
                Initialized?.Invoke();
                StartNextOperation();
            }
            else
            {
                _localizedStringTable.GetTableAsync().Completed += OnTableLoadedOnStart;
            }
        }

        private void OnTableLoadedOnStart(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<StringTable> operation)
        {
            // Must be set before LoadSubOperations, which looks up names through it.
            _loadedTable = operation.Result;
            LoadSubOperations();
            EnqueueSubOperations();
            Initialized?.Invoke();
            StartNextOperation();
        }

        public void Localize(LocalizedStringTable table)
        {
            _localizedStringTable = table;
        }

        /// <summary>
        /// Returns the localized string of the given key.
        /// Only works when the operation is localized.
        /// See <see cref="Localize"/>
        /// </summary>
        protected string GetLocalizedString(string key)
        {
            if (_localizedStringTable == null)
            {
                throw new InvalidOperationException("Operation is not localized yet. Use the Localize function.");
            }
            
            // Needs both Localize and a completed table load. Before the load, _loadedTable is
            // still null.
            return _loadedTable.GetEntry(key).GetLocalizedString();
        }

        /// <summary>
        /// Loads each and every suboperation here.
        /// </summary>
        protected abstract void LoadSubOperations();
        
        private void EnqueueSubOperations()
        {
            // Fill queue with all suboperations.
            foreach (KeyValuePair<string,Action> operation in _subOperations.ToArray())
            {
                _operationQueue.Enqueue(operation);
            }
            
            // Recorded once as the total used for the percentage.
            _operationCount = _operationQueue.Count;
        }

        /// <summary>
        /// Call this when a suboperation has completed successfully.
        /// </summary>
        protected void OnSuccess()
        {
            SignalPercentageChange();
            // The percentage is signalled before the next sub-operation starts. Finished is raised
            // only after the last one succeeds.
            if (_operationQueue.Count > 0)
            {
                StartNextOperation();
            }
            else
            {
                Finished?.Invoke();
            }
        }

        /// <summary>
        /// Call this when a suboperation has failed.
        /// </summary>
        protected void OnFailed(string reason)
        {
            // Clearing stops any further sub-operation, and Finished is not raised for this run.
            _operationQueue.Clear();
            Failed?.Invoke(reason);
        }

        /// <summary>
        /// When you want to update the progress information.
        /// </summary>
        protected void SignalSubOperationUpdate(string update)
        {
            string subOperationInformation = $"{_currentSubOperationName} {update}";
            StatusChanged?.Invoke(subOperationInformation);
        }

        private void SignalSubOperationChanged(string newSubOperationName)
        {
            _currentSubOperationName = newSubOperationName;
            StatusChanged?.Invoke(_currentSubOperationName);
        }
        
        protected void AddSubOperation(string name, Action action)
        {
            // Names are keys, so two sub-operations with the same localized name make
            // Dictionary.Add throw.
            _subOperations.Add(name, action);
        }

        private void SignalPercentageChange()
        {
            // Runs after the finished sub-operation was dequeued. With 5 sub-operations, the
            // second success leaves 3 queued, giving (5 - 3) / 5 = 0.4.
            float percentage = (_operationCount - (float)_operationQueue.Count) / _operationCount;
            PercentageChanged?.Invoke(percentage);
        }
        
        private void StartNextOperation()
        {
            // Dequeue throws on an empty queue, so LoadSubOperations must add at least one
            // sub-operation.
            var (newSubOperationName, nextAction) = _operationQueue.Dequeue();
            SignalSubOperationChanged(newSubOperationName);
            nextAction();
        }
    }
}
