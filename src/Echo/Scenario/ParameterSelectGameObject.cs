using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Echo.Scenario {

	/// <summary>
	/// Parameter that turns specific objects on / off based on the value of <see cref="StringInstance.currentValue"/>.
	/// </summary>
	public class ParameterSelectGameObject : ParameterComponent<StringInstance> {

		public enum SelectionType {

			/// <summary>
			/// Each object can be individually selected.
			/// When 2 objects have the same title, only 1 of them can the selected.
			/// </summary>
			[InspectorName("Individual")]
			INDIVDUAL,
			
			/// <summary>
			/// An object can have multiple titles.
			/// </summary>
			[InspectorName("Grouped")]
			GROUPED
		}

		[Serializable] private struct SelectionGroup {
			public string title;
			public GameObject[] selection;
		}

		[Header("Graphic Values")]
		
		[SerializeField] private SelectionType _selectionType;
		[SerializeField] private GameObject[] _selection;
		[SerializeField] private SelectionGroup[] _groupedSelection;

		public override void OnChangeStateRequest() {
			SelectGameObject();
		}

		/// <summary>
		/// Used in edit mode to test the behavior with the first parameter state.
		/// </summary>
		private void OnValidate() {
			// This runs only during play and after the instance is linked to a controller.
			if (Application.isPlaying && Instance.Controller != ParameterController.UNDETIRMINED) {
				OnChangeStateRequest();
			}
		}

		public override void AddFieldsToJson(JObject json) {
			base.AddFieldsToJson(json);
			// "None" comes first in the exported values and deactivates every object.
			AddEnumValueToJson(json, "None");
			switch(_selectionType) {
				case SelectionType.INDIVDUAL:
					foreach(GameObject selectableGameObject in _selection) {
						// Values are GameObject names, so two objects with the same name share a
						// single choice.
						AddEnumValueToJson(json, selectableGameObject.name);
					}
					break;
				case SelectionType.GROUPED:
					for(int i = 0; i < _groupedSelection.Length; i++) {
						AddEnumValueToJson(json, _groupedSelection[i].title);
					}
					break;
			}
		}

		private void SelectGameObject() {
			switch (_selectionType) {
				case SelectionType.INDIVDUAL:
					SelectIndividualGameObjects();
					break;
				case SelectionType.GROUPED:
					SelectGroupedGameObjects();
					break;
			}
		}

		/// <summary>
		/// Select GameObjects based on <see cref="ParameterSelectGameObject.SelectionType.INDIVDUAL"/>.
		/// </summary>
		private void SelectIndividualGameObjects() {
			string enumValue = Instance.currentValue;
			if (ParameterEnumValues.IsNoneString(enumValue)) {
				foreach (GameObject notSelectedGameObject in _selection) {
					notSelectedGameObject.SetActive(false);
				}
				return;
			}

			foreach(GameObject gameObjectToSelect in _selection) {
				// Only objects whose name equals the value stay active; all others are turned off.
				gameObjectToSelect.SetActive(gameObjectToSelect.name == enumValue);
			}
		}

		/// <summary>
		/// Select GameObjects based on <see cref="ParameterSelectGameObject.SelectionType.GROUPED"/>.
		/// </summary>
		private void SelectGroupedGameObjects() {
			string enumValue = Instance.currentValue;
			if (ParameterEnumValues.IsNoneString(enumValue)) {
				for (int i = 0; i < _groupedSelection.Length; i++) {
					foreach (GameObject gameObjectInGroupToDeselect in _groupedSelection[i].selection) {
						gameObjectInGroupToDeselect.SetActive(false);
					}
				}
				return;
			}

			// Objects activated by a matching group are recorded so that later groups sharing
			// those objects do not turn them off again.
			var activatedGameObjects = new List<GameObject>();
			for(int i = 0; i < _groupedSelection.Length; i++) {
				SelectionGroup selectionGroup = _groupedSelection[i];
				if (selectionGroup.title == enumValue) {
					foreach(GameObject gameObjectToSelect in selectionGroup.selection) {
						gameObjectToSelect.SetActive(true);
						activatedGameObjects.Add(gameObjectToSelect);
					}
				}
				else {
					// Deactivation checks only groups listed earlier, so an object shared with a
					// matching group that comes later is turned off and then turned back on.
					foreach(GameObject gameObjectInGroupToDeselect in selectionGroup.selection) {
						if (!activatedGameObjects.Contains(gameObjectInGroupToDeselect)) {
							gameObjectInGroupToDeselect.SetActive(false);
						}
					}
				}
			}
		}
	}
}
