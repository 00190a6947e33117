using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Echo.Create.UI
{
	[Serializable]
	public class ModelEntry
	{
		public Echo.Scenario.ModelData data = default;
		public Texture2D thumbnail = null;
	}
}
