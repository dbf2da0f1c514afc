/*
 * Gives each menu a shared lifecycle for a GameObject that carries a UIDocument. Open activates
 * the object and then calls the subclass's OnOpen. Close deactivates it, then calls OnClosed and
 * raises Closed. The static Open and Toggle methods use T to locate the menu through Gui.GetMenu
 * when none is passed.
 */
using MagnaliumEngine.Data;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

public abstract class MenuBase<T> : MonoBehaviour, IMenu where T : MenuBase<T>
{
	#region Events

	public event Action Closed;

	#endregion

	#region Fields

	private UIDocument uiDocument;
	
	#endregion


	protected UIDocument UiDocument
	{
		get
		{
			// The UIDocument is looked up lazily on first access and then cached.
			if (uiDocument == null)
			{
				uiDocument = GetComponent<UIDocument>();
			}
			return uiDocument;
		}
	}
	protected VisualElement Root => UiDocument.rootVisualElement;
	protected TElement Q<TElement>(string selector) where TElement : VisualElement => UiDocument.rootVisualElement.Q<TElement>(selector);

	public void Open(BinaryReader reader = null, SerializationContext ctx = null)
	{
		Debug.Log("Opening menu: " + typeof(T).Name);
		// The object is activated before OnOpen, so Unity's OnEnable runs first and subclasses can
		// rely on state it set up.
		gameObject.SetActive(true);
		OnOpen(reader);
	}

	public bool IsOpen()
	{
		// activeSelf reflects only this object's own flag, not whether its parents are active.
		return gameObject.activeSelf;
	}

	public void Close()
	{
		// The object is deactivated before OnClosed and Closed run, so IsOpen is already false
		// inside them.
		gameObject.SetActive(false);

		OnClosed();
		Closed?.Invoke();
	}

	protected virtual void OnClosed() { }
	protected abstract void OnOpen(BinaryReader reader, SerializationContext ctx = null);

	public static T Open(T menu = null, BinaryReader reader = null)
	{
		if (menu == null)
		{
			menu = Gui.GetMenu<T>();
		}

		if (menu == null)
		{
			Debug.LogWarning("Could not find menu of type " + typeof(T).Name);
			return null;
		}

		menu.Open(reader, null);
		return menu;
	}
	public static T Toggle(T menu = null, BinaryReader reader = null)
	{
		if (menu == null)
		{
			menu = Gui.GetMenu<T>();
		}

		if (menu == null)
		{
			// Unlike Open, a missing menu is not logged here.
			return null;
		}
		
		if (menu.IsOpen())
		{
			menu.Close();
		}
		else
		{
			menu.Open(reader, null);
		}
		return menu;
	}
}
