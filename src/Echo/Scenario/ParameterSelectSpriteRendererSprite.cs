using System;
using System.Collections.Generic;
using Echo.Shared;
using Echo.Shared.Content;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Echo.Scenario
{
    /// <summary>
    /// Applies a string parameter as the sprite of one SpriteRenderer, choosing by name from a
    /// serialized list or from remotely uploaded textures.
    /// </summary>
    public class ParameterSelectSpriteRendererSprite : ParameterComponent<StringInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private SpriteRetrievalMethod _spriteRetrieval;
        [SerializeField] private Sprite[] _sprites;
        
        private IRemoteTextureProvider _textureProvider;
        private Dictionary<string, Sprite> _createdRemoteSprites;
        private Sprite _defaultSpriteValue;
        private Color _defaultSpriteColor;

        private void Awake()
        {
            if (_spriteRetrieval == SpriteRetrievalMethod.REMOTE_USER_UPLOAD_REFERENCE)
            {
                // Only the remote retrieval path uses this cache, so it stays null for project
                // references.
                _createdRemoteSprites = new Dictionary<string, Sprite>();
            }
            
            // Captured before any parameter change, so "Ingebouwd" can later restore the sprite
            // and colour set up in the scene.
            _defaultSpriteValue = _renderer.sprite;
            _defaultSpriteColor = _renderer.color;
        }

        public override void OnChangeStateRequest()
        {
            SetRendererSprite();
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            // Lists "Geen" and "Ingebouwd" before the sprite names, so the first two options are
            // always clear and restore default.
            json["mediaUsage"] = (int)ParameterMediaUsage.IMAGE;
            
            AddEnumValueToJson(json, "Geen");
            AddEnumValueToJson(json, "Ingebouwd");
            foreach (var sprite in _sprites)
            {
                AddEnumValueToJson(json, sprite.name);
            }
        }

        private void SetRendererSprite()
        {
            var newValue = Instance.currentValue;
            
            // A null or empty value leaves the renderer as it is rather than clearing it.
            if (string.IsNullOrEmpty(newValue)) return;
            
            Sprite sprite;
            
            switch (newValue)
            {
                // "Geen" and "None" both hide the renderer; a clear colour is set as well as a
                // null sprite.
                case "Geen":
                    SetSprite(null, Color.clear);
                    return;
                case "None":
                    SetSprite(null, Color.clear);
                    return;
                case "Ingebouwd":
                    SetSprite(_defaultSpriteValue, _defaultSpriteColor);
                    return;
                default:
                    switch (_spriteRetrieval)
                    {
                        case SpriteRetrievalMethod.CLIENT_PROJECT_REFERENCE:
                            sprite = GetSpriteUsingProjectReference(newValue);
                            break;
                        case SpriteRetrievalMethod.REMOTE_USER_UPLOAD_REFERENCE:
                            sprite = GetSpriteUsingRemoteReference(newValue);
                            break;
                        default:
                            // Thrown only for a retrieval method added to the enum without a case
                            // here.
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
            }

            // A name that is not found gives a null sprite but keeps the default colour.
            SetSprite(sprite, _defaultSpriteColor);
        }

        private Sprite GetSpriteUsingProjectReference(string spriteName)
        {
            var sprite = GetSpriteUsingTextureName(spriteName);
            
            if (sprite == null)
            {
                Debug.LogWarning($"[Parameter] {spriteName} not found in referenced sprites of {Instance.Title}");
            }
            
            return sprite;
        }

        private Sprite GetSpriteUsingTextureName(string spriteName)
        {
            foreach (var sprite in _sprites)
            {
                if (sprite.name == spriteName)
                {
                    return sprite;
                }
            }

            return null;
        }

        /// <summary>
        /// Sprites made from remote textures are cached per name, so a repeated value reuses the
        /// same Sprite instead of creating another one.
        /// </summary>
        private Sprite GetSpriteUsingRemoteReference(string spriteName)
        {
            if (!InitializeTextureProvider()) return null;
            
            var texture = _textureProvider.GetTexture(spriteName);
            
            if (texture == null)
            {
                Debug.LogWarning($"[Parameter] {spriteName} not found in remote textures of {Instance.Title}");
                return null;
            }
            
            if (!_createdRemoteSprites.TryGetValue(spriteName, out var sprite))
            {
                sprite = TextureUtility.TextureToSprite(texture);
                _createdRemoteSprites.Add(spriteName, sprite);
            }
            
            return sprite;
        }

        private void SetSprite(Sprite value, Color color)
        {
            _renderer.sprite = value;
            _renderer.color = color;
        }

        private bool InitializeTextureProvider()
        {
            // The provider is looked up lazily on first use and kept once it is found; a failed
            // lookup is tried again on the next call.
            if (_textureProvider != null) return true;
            
            _textureProvider = TaggedGameObjects.Provider.GetComponent<IRemoteTextureProvider>(true);

            if (_textureProvider == null)
            {
                Debug.LogWarning($"Could not find texture provider on {Instance.Controller}.");
            }
            
            return _textureProvider != null;
        }
    }
}
