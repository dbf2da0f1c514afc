// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.UIElements
{
	/// <summary>
	/// Builds its root from the UXML file at SourceAssetPath. The tree is rebuilt when the
	/// document is enabled again after being disabled (as the engine does), and is attached to
	/// its panel while enabled.
	/// </summary>
	public class UIDocument : MonoBehaviour
	{
		private static PanelSettings defaultPanelSettings;
		private PanelSettings settings;
		private PanelRootElement root;
		private bool stale = true;
		private string sourceAssetPath;

		public PanelSettings panelSettings
		{
			get => settings ??= defaultPanelSettings ??= new PanelSettings();
			set
			{
				root?.RemoveFromHierarchy();
				settings = value;
				if (root != null && isActiveAndEnabled)
					Attach();
			}
		}

		/// <summary>
		/// Path of the UXML file the root is built from (set by the host; not part of the engine API).
		/// </summary>
		public string SourceAssetPath
		{
			get => sourceAssetPath;
			set
			{
				sourceAssetPath = value;
				stale = true;
			}
		}

		public VisualElement rootVisualElement
		{
			get
			{
				if (stale || root == null)
					Build();
				return root;
			}
		}

		private void OnEnable()
		{
			if (stale || root == null)
				Build();
			else
				Attach();
		}

		private void OnDisable()
		{
			root?.RemoveFromHierarchy();
			stale = true;
		}

		private void Build()
		{
			root?.RemoveFromHierarchy();
			root = new PanelRootElement(null, () =>
			{
				VisualElement parent = root.parent ?? panelSettings.Panel.visualTree;
				return new Rect(0f, 0f, parent.layout.width, parent.layout.height);
			});
			if (!string.IsNullOrEmpty(sourceAssetPath))
				UxmlLoader.Load(sourceAssetPath, root);
			stale = false;
			if (isActiveAndEnabled)
				Attach();
		}

		private void Attach()
		{
			if (root.parent == null)
				panelSettings.Panel.visualTree.hierarchy.Add(root);
		}

		internal override void ResetAfterClone()
		{
			base.ResetAfterClone();
			root = null;
			stale = true;
		}
	}
}
