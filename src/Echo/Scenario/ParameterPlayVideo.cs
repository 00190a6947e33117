using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Video;
using Echo.Shared;
using Echo.Shared.Content;
using static Echo.Shared.TaggedGameObjects;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that plays VideoClips based on <see cref="StringInstance.currentValue"/>.
	/// </summary>
	public class ParameterPlayVideo : ParameterComponent<StringInstance> {

		[Header("Graphic Values")]
		
		[SerializeField] private VideoPlayer _player;
		[SerializeField] private VideoRetrievalMethod _videoRetrieval;
		[SerializeField] private VideoClip[] _videoClips;
		
		private IRemoteVideoProvider _videoProvider;
		private VideoClip _defaultVideoClipValue;

		private void Awake() {
			// The clip assigned in the scene is kept so that "Ingebouwd" can play it again.
			_defaultVideoClipValue = _player.clip;
		}

		public override void OnChangeStateRequest() {
			PlayVideo();
		}

		public override void AddFieldsToJson(JObject json) {
			base.AddFieldsToJson(json);
			
			json["mediaUsage"] = (int) ParameterMediaUsage.VIDEO;
			// This exports "None" while PlayVideo also accepts "Geen"; both reset the player.
			AddEnumValueToJson(json, "None");
			AddEnumValueToJson(json, "Ingebouwd");
			foreach(VideoClip videoClip in _videoClips) {
				AddEnumValueToJson(json, videoClip.name);
			}
		}

		#region Video Playback Management

		/// <summary>
		/// Plays a video clip based on the Indexer's current value.
		/// </summary>
		private void PlayVideo() {
			string stateValue = Instance.currentValue;
			if (string.IsNullOrEmpty(stateValue)) {
				return;
			}
			
			switch(stateValue) {
				case "Geen":
					ResetVideoPlayer();
					return;
				case "None":
					ResetVideoPlayer();
					return;
				case "Ingebouwd":
					PlayVideo(_defaultVideoClipValue);
					return;
				default:
					switch(_videoRetrieval) {
						case VideoRetrievalMethod.CLIENT_PROJECT_REFERENCE:
							PlayVideoClipUsingProjectReference(stateValue);
							break;
						
						case VideoRetrievalMethod.REMOTE_USER_UPLOAD_REFERENCE:
							PlayVideoUsingRemoteReference(stateValue);
							break;
						
						default:
							// An unknown retrieval method throws, so new enum members must be
							// handled here.
							throw new ArgumentOutOfRangeException();
					}
					return;
			}
		}

		private void ResetVideoPlayer() {
			if (_player.isPlaying) {
				_player.Stop();
			}

			// Rewinding to frame 0 and clearing the render texture removes the last shown frame
			// from the screen.
			if (_player.frame != 0) {
				_player.frame = 0;
				TextureUtility.ClearRenderTexture(_player.targetTexture);	
			}
		}

		/// <summary>
		/// Tries to play a pre-referenced video clip.
		/// </summary>
		private void PlayVideoClipUsingProjectReference(string videoClipName) {
			VideoClip videoClip = GetVideoClipUsingProjectReference(videoClipName);
			if (videoClip == null) {
				Debug.LogWarning("[Parameter] Video clip " + videoClipName + " not found in parameter " + Instance.Title);
				return;
			}
			
			PlayVideo(videoClip);
		}
		
		/// <summary>
		/// Finds a video clip on the parameter with the requested name.
		/// </summary>
		private VideoClip GetVideoClipUsingProjectReference(string videoClipName) {
			foreach (VideoClip videoClip in _videoClips) {
				if (videoClip.name == videoClipName) {
					return videoClip;
				}
			}

			return null;
		}

		/// <summary>
		/// Tries to play a video that was downloaded from a remote source.
		/// </summary>
		private void PlayVideoUsingRemoteReference(string videoClipName) {
			// Without a remote provider, the request is dropped after the warning already logged.
			if (!InitializeVideoProvider()) {
				return;
			}
			
			string videoUrl = _videoProvider.GetFilePathOfVideo(videoClipName);
			// A null path means the provider has no video under this name.
			if (videoUrl == null) {
				Debug.LogWarning("[Parameter] Video clip " + videoClipName + " not found in parameter " + Instance.Title);
				return;
			}
			
			PlayVideo(videoUrl);
		}

		/// <summary>
		/// Plays the desired VideoClip on the <see cref="VideoPlayer"/>.
		/// </summary>
		private void PlayVideo(VideoClip videoClip) {
			if (_player.isPlaying) {
				_player.Stop();
			}
			
			// The source must be set to match clip or URL playback, because the player may have
			// been left in the other mode.
			_player.source = VideoSource.VideoClip;
			_player.clip = videoClip;
			_player.Play();
		}

		/// <summary>
		/// Plays the desired url as a VideoClip on the <see cref="VideoPlayer"/>.
		/// </summary>
		private void PlayVideo(string videoUrl) {
			if (_player.isPlaying) {
				_player.Stop();
			}
			
			_player.source = VideoSource.Url;
			_player.url = videoUrl;
			_player.Play();
		}
		
		/// <summary>
		/// Initializes the video provider based on a request.
		/// Returns false when no video provider could be found.
		/// </summary>
		private bool InitializeVideoProvider() {
			// The provider is looked up once and cached; a failed lookup is retried on the next
			// request.
			if (_videoProvider != null) {
				return true;
			}
			
			_videoProvider = Provider.GetComponent<IRemoteVideoProvider>(true);
			if (_videoProvider == null) {
				Debug.LogWarning($"Could not find video provider on {Instance.Controller}.");
			}
			
			return _videoProvider != null;
		}
		
		#endregion
	}
}
