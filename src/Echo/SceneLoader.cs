using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Echo
{
	public class SceneLoader : MonoBehaviour
	{
		[Header("Loading Options")]
		public bool autoLoad = true;
		public float loadDelay = 0;

		[Header("Scenes")]
		public string singleScene;
		public string[] additiveScenes;

		/// <summary>
		/// With a positive delay both loads wait; otherwise they run in the same frame.
		/// </summary>
		private void Start()
		{
			if (autoLoad)
			{
				if (loadDelay > 0)
				{
					StartCoroutine(DelayedAutoload());
				}
				else
				{
					// The single load goes first; starting it after the additive loads would
					// replace the scenes they add.
					LoadSceneSingle();
					LoadScenesAdditive();
				}
			}
		}

		IEnumerator DelayedAutoload()
		{
			yield return new WaitForSeconds(loadDelay);

			LoadSceneSingle();
			LoadScenesAdditive();
		}

		public void LoadSceneSingle()
		{
			// An empty name skips the single load, so only additive scenes are loaded.
			if (!(singleScene == ""))
			{
				Debug.Log("SceneLoader - Loading scene: " + singleScene);
				SceneManager.LoadSceneAsync(singleScene, LoadSceneMode.Single);
			}
		}

		public void LoadSceneSingle(string _Scene)
		{
			Debug.Log("SceneLoader - Loading scene: " + _Scene);
			SceneManager.LoadSceneAsync(_Scene, LoadSceneMode.Single);
		}

		public void LoadScenesAdditive()
		{
			// A null array throws here, since only the length is checked.
			if (!(additiveScenes.Length == 0))
			{
				for (int i = 0; i < additiveScenes.Length; i++)
				{
					Debug.Log("SceneLoader - Adding scene: " + additiveScenes[i]);
					SceneManager.LoadSceneAsync(additiveScenes[i], LoadSceneMode.Additive);
				}
			}
		}

		public void LoadScenesAdditive(string[] _Scenes)
		{
			for (int i = 0; i < _Scenes.Length; i++)
			{
				Debug.Log("SceneLoader - Adding scene: " + _Scenes[i]);
				SceneManager.LoadSceneAsync(_Scenes[i], LoadSceneMode.Additive);
			}
		}

		/// <summary>
		/// Unloads only the scenes in additiveScenes, not scenes passed to the overload that takes
		/// an array.
		/// </summary>
		public void UnloadAdditiveScenes()
		{
			if (!(additiveScenes.Length == 0))
			{
				for (int i = 0; i < additiveScenes.Length; i++)
				{
					Debug.Log("SceneLoader - Removing scene: " + additiveScenes[i]);
					SceneManager.UnloadSceneAsync(additiveScenes[i]);
				}
			}
		}
	}
}
