using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Echo.Shared;
using Echo.Shared.Content;
using static Echo.Shared.TaggedGameObjects;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that swaps the sprite of an image based on the state of an indexer.
	/// </summary>
	public class ParameterSelectImageSprite : ParameterComponent<StringInstance> {

		[Header("Graphic Values")]
		
		
		[SerializeField] private Image _image;
		[SerializeField] private SpriteRetrievalMethod _spriteRetrieval;
		[SerializeField] private Sprite[] _sprites;
		
		private IRemoteTextureProvider _textureProvider;
		private Sprite _defaultSpriteValue;
		private Color _defaultSpriteColor;
		private Dictionary<string, Sprite> _createdRemoteSprites;

		private void Awake() {
			// The sprite cache exists only for remote retrieval, which is the only mode that uses
			// it.
			if (_spriteRetrieval == SpriteRetrievalMethod.REMOTE_USER_UPLOAD_REFERENCE) {
				_createdRemoteSprites = new Dictionary<string, Sprite>();
			}
			
			// The scene's sprite and color are kept so that "Ingebouwd" can restore both.
			_defaultSpriteValue = _image.sprite;
			_defaultSpriteColor = _image.color;
		}

		public override void OnChangeStateRequest() {
			SetImageSprite();
		}

		public override void AddFieldsToJson(JObject json) {
			base.AddFieldsToJson(json);
			
			json["mediaUsage"] = (int) ParameterMediaUsage.IMAGE;
			AddEnumValueToJson(json, "Geen");
			AddEnumValueToJson(json, "Ingebouwd");
			foreach(Sprite sprite in _sprites) {
				AddEnumValueToJson(json, sprite.name);
			}
		}
		
		private void SetImageSprite() {
			string stateValue = Instance.currentValue;
			if (string.IsNullOrEmpty(stateValue)) {
				return;
			}
			
			switch(stateValue) {
				case "Geen":
					// The color is set to clear as well as removing the sprite, since an Image
					// without a sprite still draws its color.
					SetSprite(null, Color.clear);
					return;
				case "None":
					SetSprite(null, Color.clear);
					return;
				case "Ingebouwd":
					SetSprite(_defaultSpriteValue, _defaultSpriteColor);
					return;
				default:
					Sprite sprite;
					switch(_spriteRetrieval) {
						case SpriteRetrievalMethod.CLIENT_PROJECT_REFERENCE:
							sprite = GetSpriteUsingProjectReference(stateValue);
							break;
						
						case SpriteRetrievalMethod.REMOTE_USER_UPLOAD_REFERENCE:
							sprite = GetSpriteUsingRemoteReference(stateValue);
							break;
						
						default:
							throw new ArgumentOutOfRangeException();
					}
					// A lookup that fails passes null here, which clears the sprite but keeps the
					// default color.
					SetSprite(sprite, _defaultSpriteColor);
					return;
			}
		}

		/// <summary>
		/// Finds a Sprite on the parameter with the requested name.
		/// </summary>
		private Sprite GetSpriteUsingProjectReference(string spriteName) {
			Sprite sprite = GetSpriteUsingTextureName(spriteName);
			if (sprite == null) {
				Debug.LogWarning("[Parameter] " + spriteName + " not found in referenced sprites of " + Instance.Title);
			}
			return sprite;
		}

		private Sprite GetSpriteUsingTextureName(string spriteName) {
			foreach (Sprite sprite in _sprites) {
				if (sprite.name == spriteName) {
					return sprite;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds a Sprite that was downloaded from a remote source.
		/// </summary>
		private Sprite GetSpriteUsingRemoteReference(string spriteName) {
			if (!InitializeTextureProvider()) {
				return null;
			}
			
			var texture = _textureProvider.GetTexture(spriteName);
			if (texture == null) {
				Debug.LogWarning("[Parameter] " + spriteName + " not found in remote textures of " + Instance.Title);
				return null;
			}

			// Sprites are cached by name so each remote texture is converted only once; a later
			// texture under the same name still returns the old sprite.
			if (!_createdRemoteSprites.TryGetValue(spriteName, out Sprite sprite)) {
				sprite = TextureUtility.TextureToSprite(texture);
				_createdRemoteSprites.Add(spriteName, sprite);
			}
			
			return sprite;
		}

		private void SetSprite(Sprite value, Color color) {
			_image.sprite = value;
			_image.color = color;
		}

		/// <summary>
		/// Initializes the texture provider based on a request.
		/// Returns false when no texture provider could be found.
		/// </summary>
		private bool InitializeTextureProvider() {
			if (_textureProvider != null) {
				return true;
			}
			
			// A failed lookup leaves the field null, so the next request tries again.
			_textureProvider = Provider.GetComponent<IRemoteTextureProvider>(true);
			if (_textureProvider == null) {
				Debug.LogWarning($"Could not find texture provider on {Instance.Controller}.");
			}
			
			return _textureProvider != null;
		}
	}
}
