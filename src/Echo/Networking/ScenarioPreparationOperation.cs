using System;
using System.Collections;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Encapsulates an asynchronous operation that prepares the scenario content.
    /// </summary>
    public class ScenarioPreparationOperation
    {
        public bool IsDone { get; private set; }
        /// <summary>
        /// OnComplete is a public field. It has to be assigned before the next frame, or the
        /// completion is missed.
        /// </summary>
        public Action OnComplete;

        private readonly ScenarioLoadInfo _scenarioInfo;
        
        public ScenarioPreparationOperation(ScenarioLoadInfo scenarioInfo)
        {
            _scenarioInfo = scenarioInfo;
            // Guide clients cannot create this operation; the constructor throws outside the
            // Explore application.
            if (!EchoExplore.IsExploreApplication)
            {
                throw new InvalidOperationException("ScenarioPreparationOperation is only available on the Explore application.");
            }

            EchoApp.Coroutine(PrepareScenarioContent());
        }

        /// <summary>
        /// The yield defers completion, so the caller can attach OnComplete after the constructor
        /// returns.
        /// </summary>
        private IEnumerator PrepareScenarioContent()
        {
            yield return null;

            IsDone = true;
            OnComplete?.Invoke();
        }
    }
}
