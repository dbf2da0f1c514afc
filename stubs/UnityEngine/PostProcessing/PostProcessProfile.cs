// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		/// <summary>
		/// The profile's settings of type T, added on first request.
		/// </summary>
		public T GetSetting<T>() where T : PostProcessEffectSettings
		{
			foreach (PostProcessEffectSettings setting in settings)
			{
				if (setting is T found)
					return found;
			}
			var created = (T)Activator.CreateInstance(typeof(T));
			settings.Add(created);
			return created;
		}
	}
}
