using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that plays AudioClips based on <see cref="StringInstance.currentValue"/>.
	/// </summary>
	public class ParameterPlaySound : ParameterComponent<StringInstance> {
		private enum SoundPlaybackBehavior {
			[InspectorName("InterruptAndReplace")]
			INTERRUPT_AND_REPLACE,
			
			[InspectorName("WaitAndPlay")]
			WAIT_AND_PLAY,
			
			[InspectorName("DoNothing")]
			DO_NOTHING,
		}

		[Header("Graphic Values")]
		
		[SerializeField] private SoundPlaybackBehavior _playbackBehavior;
		[SerializeField] private AudioSource _audioSource;
		[SerializeField] private AudioClip[] _audioClips;

		private AudioClip _audioClipInWaiting;
		private Coroutine _waitAndPlayRoutine;

		/// <summary>
		/// The initial AudioClip setting, which is always represented by the 'Ingebouwd' enum state.
		/// </summary>
		private AudioClip _defaultAudioClipValue;

		private void Awake() {
			// The clip assigned in the scene is kept so that "Ingebouwd" can restore it after
			// other clips have replaced it.
			_defaultAudioClipValue = _audioSource.clip;
		}

		public override void OnChangeStateRequest() {
			PlaySound();
		}

		public override void AddFieldsToJson(JObject json) {
			base.AddFieldsToJson(json);

			// "Geen" and "Ingebouwd" are exported ahead of the clip names, so a clip with either
			// name could never be selected.
			AddEnumValueToJson(json, "Geen");
			AddEnumValueToJson(json, "Ingebouwd");
			foreach(AudioClip audioClip in _audioClips) {
				AddEnumValueToJson(json, audioClip.name);
			}
		}

		public override void OnPause() {
			base.OnPause();
			if (_audioSource.isPlaying) {
				_audioSource.Pause();
			}
		}

		public override void OnStop() {
			base.OnStop();
			StopAudio();
		}

		public override void OnContinue() {
			base.OnContinue();
			// Playback resumes only when a sound is selected; a "None" value stays silent after
			// continuing.
			if (!_audioSource.isPlaying && !ParameterEnumValues.IsNoneString(Instance.currentValue)) {
				_audioSource.Play();
			}
		}

		#region Audio Playback Management

		/// <summary>
		/// Plays an audio clip based on the Indexer's current value.
		/// </summary>
		private void PlaySound() {
			string stateValue = Instance.currentValue;
			if (string.IsNullOrEmpty(stateValue)) {
				return;
			}
			
			// "Geen" and "None" both stop playback, so either spelling of the empty choice works.
			switch(stateValue) {
				case "Geen":
					StopAudio();
					return;
				case "None":
					StopAudio();
					return;
				case "Ingebouwd":
					PlayAudioClipBasedOnPlaybackBehavior(_defaultAudioClipValue);
					return;
				default:
					AudioClip audioClip = GetAudioClipUsingSoundName(stateValue);
					if (audioClip == null) {
						Debug.LogWarning("[Parameter] Audio clip " + stateValue + " not found in parameter " + Instance.Title);
						return;
					}
					
					PlayAudioClipBasedOnPlaybackBehavior(audioClip);
					return;
			}
		}

		private void PlayAudioClipBasedOnPlaybackBehavior(AudioClip audioClip) {
			switch(_playbackBehavior) {
				case SoundPlaybackBehavior.INTERRUPT_AND_REPLACE:
					InterruptAndReplaceWithAudioClip(audioClip);
					break;
				
				case SoundPlaybackBehavior.WAIT_AND_PLAY:
					WaitAndPlayAudioClip(audioClip);
					break;
				
				case SoundPlaybackBehavior.DO_NOTHING:
					if (!_audioSource.isPlaying) {
						PlayAudioClip(audioClip);
					}
					break;

				default:
					break;
			}
		}

		private void InterruptAndReplaceWithAudioClip(AudioClip audioClip) {
			if (_audioSource.isPlaying) {
				_audioSource.Stop();
			}
			PlayAudioClip(audioClip);
		}

		private void WaitAndPlayAudioClip(AudioClip audioClip) {
			// While a wait is already running, a newer request only replaces the queued clip, so
			// only the latest request plays.
			if (_waitAndPlayRoutine != null) {
				_audioClipInWaiting = audioClip;
				return;
			}
			
			if (_audioSource.isPlaying) {
				_audioClipInWaiting = audioClip;
				_waitAndPlayRoutine = StartCoroutine(PlayAudioClipAfterAudioSourceFinished());
			}
			else {
				PlayAudioClip(audioClip);
			}
		}

		private AudioClip GetAudioClipUsingSoundName(string soundName) {
			foreach (AudioClip audioClip in _audioClips) {
				if (audioClip.name == soundName) {
					return audioClip;
				}
			}
			return null;
		}

		private void PlayAudioClip(AudioClip audioClip) {
			_audioSource.clip = audioClip;
			_audioSource.Play();
		}

		private void StopAudio() {
			// Stopping also cancels any queued clip, so a stop is not followed by a delayed sound.
			_audioSource.Stop();
			if (_waitAndPlayRoutine != null) {
				StopCoroutine(_waitAndPlayRoutine);
				_waitAndPlayRoutine = null;
				_audioClipInWaiting = null;
			}
		}

		private IEnumerator PlayAudioClipAfterAudioSourceFinished() {
			// The wait also holds while the instance is paused, because a paused source is not
			// counted as playing and the queued clip would otherwise start during a pause.
			while (_audioSource.isPlaying || Instance.IsPaused) {
				yield return null;
			}

			_audioSource.clip = _audioClipInWaiting;
			_audioSource.Play();
			_audioClipInWaiting = null;
			_waitAndPlayRoutine = null;
		}

		#endregion
	}
}
