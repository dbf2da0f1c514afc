// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Form fields sent as application/x-www-form-urlencoded.
	/// </summary>
	public class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

		public byte[] data
		{
			get
			{
				var builder = new StringBuilder();
				foreach (KeyValuePair<string, string> entry in fields)
				{
					if (builder.Length > 0)
						builder.Append('&');
					builder.Append(Uri.EscapeDataString(entry.Key)).Append('=').Append(Uri.EscapeDataString(entry.Value));
				}
				return Encoding.UTF8.GetBytes(builder.ToString());
			}
		}
	}
}
