// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
	/// <summary>
	/// Builds elements from a UXML file. An element's name is its type: UnityEngine.UIElements
	/// first, then a VisualElement type of that full or simple name in any loaded assembly. The
	/// attributes name, class, style and tooltip are handled here; any other sets the public (or
	/// [UxmlAttribute]) property or field of that name ("click-sound" sets ClickSound). Style and
	/// Template tags are skipped.
	/// </summary>
	internal static class UxmlLoader
	{
		private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static void Load(string path, VisualElement root)
		{
			XDocument document;
			try
			{
				document = XDocument.Load(path);
			}
			catch (Exception e)
			{
				Debug.LogError($"Could not load UXML '{path}': {e.Message}");
				return;
			}

			if (document.Root.Name.LocalName == "UXML")
			{
				foreach (XElement child in document.Root.Elements())
					AddElement(root, child, path);
			}
			else
			{
				AddElement(root, document.Root, path);
			}
		}

		private static void AddElement(VisualElement parent, XElement xml, string path)
		{
			string typeName = xml.Name.LocalName;
			// Skipping these tags differs from Unity, which attaches the sheet named by a Style
			// tag and lets Instance tags build copies of a Template.
			if (typeName is "Style" or "Template")
				return;

			Type type = ResolveType(xml.Name.NamespaceName, typeName);
			VisualElement element;
			if (type == null)
			{
				Debug.LogWarning($"UXML '{path}': unknown element type '{typeName}', a VisualElement is used.");
				element = new VisualElement();
			}
			else
			{
				element = (VisualElement)Activator.CreateInstance(type, true);
			}

			string value = null;
			foreach (XAttribute attribute in xml.Attributes())
			{
				if (attribute.IsNamespaceDeclaration)
					continue;
				switch (attribute.Name.LocalName)
				{
					case "name": element.name = attribute.Value; break;
					case "class":
						foreach (string className in attribute.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
							element.AddToClassList(className);
						break;
					case "style": ((InlineStyle)element.style).Parse(attribute.Value); break;
					case "tooltip": element.tooltip = attribute.Value; break;
					case "enabled": element.SetEnabled(attribute.Value != "false"); break;
					case "value": value = attribute.Value; break;
					default: SetMember(element, attribute.Name.LocalName, attribute.Value); break;
				}
			}
			if (value != null)
				SetMember(element, "value", value);

			parent.Add(element);
			foreach (XElement child in xml.Elements())
				AddElement(element, child, path);
		}

		private static Type ResolveType(string xmlNamespace, string typeName)
		{
			string key = xmlNamespace + ":" + typeName;
			lock (types)
			{
				if (types.TryGetValue(key, out Type cached))
					return cached;

				Type found = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + typeName);
				if (!IsElementType(found))
				{
					Type[] all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).Where(IsElementType).ToArray();
					string fullName = string.IsNullOrEmpty(xmlNamespace) || xmlNamespace == "UnityEngine.UIElements" ? typeName : xmlNamespace + "." + typeName;
					found = all.FirstOrDefault(t => t.FullName == fullName)
						?? all.FirstOrDefault(t => t.FullName == typeName)
						?? all.FirstOrDefault(t => t.Name == typeName);
				}
				types[key] = found;
				return found;
			}
		}

		private static bool IsElementType(Type type) => type != null && typeof(VisualElement).IsAssignableFrom(type) && !type.IsAbstract && !type.IsGenericTypeDefinition;

		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		private static void SetMember(VisualElement element, string attributeName, string text)
		{
			string wanted = attributeName.Replace("-", "");
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = element.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (MemberInfo member in type.GetMembers(flags))
				{
					var marker = member.GetCustomAttribute<UxmlAttributeAttribute>();
					bool named = marker?.name != null ? marker.name == attributeName : string.Equals(member.Name, wanted, StringComparison.OrdinalIgnoreCase);
					if (!named)
						continue;
					if (member is PropertyInfo property && property.SetMethod != null && (property.SetMethod.IsPublic || marker != null) && property.GetIndexParameters().Length == 0)
					{
						if (TryConvert(text, property.PropertyType, out object converted))
							property.SetValue(element, converted);
						return;
					}
					if (member is FieldInfo field && !field.IsInitOnly && (field.IsPublic || marker != null))
					{
						if (TryConvert(text, field.FieldType, out object converted))
							field.SetValue(element, converted);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Only string, bool, int, float, double, enums and List&lt;string&gt; convert here. Any
		/// other type, or text that fails to parse, leaves the member unchanged. Unity's
		/// UxmlAttribute also converts types such as Color, vectors and asset references.
		/// </summary>
		private static bool TryConvert(string text, Type type, out object result)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			result = null;
			if (type == typeof(string))
				result = text;
			else if (type == typeof(bool) && bool.TryParse(text, out bool b))
				result = b;
			else if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
				result = i;
			else if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
				result = f;
			else if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
				result = d;
			else if (type.IsEnum && Enum.TryParse(type, text.Replace("-", ""), true, out object e))
				result = e;
			else if (type == typeof(List<string>))
				result = text.Split(',').Select(s => s.Trim()).ToList();
			return result != null;
		}
	}
}
