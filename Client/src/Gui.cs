using UnityEngine;
using System.IO;
using MagnaliumEngine.Data;
using static VKClient;
using System.Linq;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class Gui :
Singleton<Gui>
{
    [SerializeField]
    private SelectionManager selectionManager;
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private AudioClip defaultButtonHoverSound;
    [SerializeField]
    private AudioClip defaultButtonClickSound;
    [SerializeField]
    private UnityEngine.UIElements.PanelSettings panelSettings;

    public static AudioClip DefaultButtonHoverSound => Instance.defaultButtonHoverSound;
    public static AudioClip DefaultButtonClickSound => Instance.defaultButtonClickSound;

    private MessageManager messageManager;
    /// <summary>
    /// Created on first access, so AddMessage and the subscription in Start work in either order.
    /// </summary>
    public MessageManager MessageManager =>
        messageManager ?? (messageManager = new MessageManager());
    public float GuiScale
    {
        get => panelSettings.scale;
        // Writes to the shared PanelSettings asset, so every panel that uses it is rescaled.
        set => panelSettings.scale = value;
    }

    private void Start()
    {
        Client.MessageReceived += MessageManager.AddMessage;
    }
    private void Update()
    {
        // Open Debug GUI
        if (Input.GetKeyDown(KeyCode.F3))
        {
            SingletonGui<DebugGui>.Toggle();
        }

        // Close menus with [Escape]
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleEscape();
        }
        // Toggle fullscreen with [F11] or [Alt] + [Enter]
        if (Input.GetKeyDown(KeyCode.F11) || (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.Return)))
        {
            BooleanOption fullscreenToggle = GameOptions.Instance.GetOption("Graphics", "Display", "Full Screen") as BooleanOption;
            fullscreenToggle.CurrentValue = !fullscreenToggle.CurrentValue;
        }
        // Toggle inventory
        if (Input.GetKeyDown(KeyCode.I) && SingletonGui<PlayGui>.IsActive)
        {
            InventoryMenuGui.Toggle();
        }

        // Open context menu on hover entity
        if (Input.GetButtonDown("Context") && selectionManager.CurrentHighlighted != null)
        {
            ISelectable ent = selectionManager.CurrentHighlighted;

            // The highlight's context data is reused. Its options are cleared first so that
            // entries from the previous opening do not pile up before the entity adds its own.
            ContextMenuData data = selectionManager.HighlightContext;
            data.Options.Clear();
            ent.PopulateContextMenuOptions(data);

            ContextMenu menu = MenuBase<ContextMenu>.Open();
            menu.DisplayContextMenu(data);

            Debug.Log($"Opened context menu");
        }
    }
    /// <summary>
    /// Each press does exactly one thing, in priority order: clear the selection, else close the
    /// first active menu, else send OnEscape to the first IGui under this object, else log a
    /// warning.
    /// </summary>
    private void HandleEscape()
    {
        // Unselect if something is selected
        if (Singleton<SelectionManager>.Instance.CurrentSelected != null)
        {
            Singleton<SelectionManager>.Instance.Deselect();
        }
        // Close first open menu
        else if (GetActiveMenus() is IMenu[] activeMenus && activeMenus.Length > 0)
        {
            activeMenus[0].Close();
        }
        // Send escape command to the first GUI on GuiController
        else if (transform.GetComponentsInChildren<IGui>() is IGui[] guis && guis.Length > 0)
        {
            // The break after the first call means only guis[0] receives OnEscape.
            for (int i = 0; i < guis.Length; ++i)
            {
                guis[i].OnEscape();
                break;
            }
        }
        else
        {
            Debug.LogWarning($"Unhandled 'Escape' input in GuiController");
        }
    }
    public static void PlaySound(AudioClip audioClip, float pitchVariation = 0)
    {
        // The pitch is drawn from [1 - v, 1 + v]. For example, v = 0.1 gives a value between 0.9
        // and 1.1, and v = 0 keeps it at exactly 1.
        Instance.audioSource.pitch = Random.Range(1 - pitchVariation, 1 + pitchVariation);
        Instance.audioSource.PlayOneShot(audioClip);
    }

    /// <summary>
    /// Finds a direct child by exact name, then its IGui component, and opens it with the reader
    /// and context. It returns null with a warning if either lookup fails. CloseGui mirrors this
    /// but calls Close.
    /// </summary>
    public static IGui OpenGui(string guiName, BinaryReader reader, SerializationContext ctx)
    {
        Transform child = Instance.transform.Find(guiName);
        if (child == null)
        {
            Debug.LogWarning($"GuiController could not find GUI of name \"{guiName}\"");
            return null;
        }
        if (!child.TryGetComponent<IGui>(out var gui))
        {
            Debug.LogWarning($"GuiController found a child object of name \"{guiName}\" but no component implementing IGui");
            return null;
        }
        gui.Open(reader, ctx);
        return gui;
    }
    public static IGui CloseGui(string guiName)
    {
        Transform child = Instance.transform.Find(guiName);
        if (child == null)
        {
            Debug.LogWarning($"GuiController could not find GUI of name \"{guiName}\"");
            return null;
        }
        if (!child.TryGetComponent<IGui>(out var gui))
        {
            Debug.LogWarning($"GuiController found a child object of name \"{guiName}\" but no component implementing IGui");
            return null;
        }
        gui.Close();
        return gui;
    }

    /// <summary>
    /// Passing false skips inactive objects, so only menus active in the hierarchy under the
    /// "Menus" child are returned.
    /// </summary>
    public static IMenu[] GetActiveMenus() => Instance.transform.Find("Menus").GetComponentsInChildren<IMenu>(false);
    public static void CloseAllMenus()
    {
        foreach (IMenu menu in GetActiveMenus())
        {
            menu.Close(); // Using this instead of Destroy() which could error if the object this script is attached to is destroyed
        }
    }
    public static T GetMenu<T>() where T : IMenu
    {
        // Includes inactive objects, so a closed menu can still be found and opened. The first
        // match of type T wins.
        return Instance.GetComponentInChildren<T>(true);
    }
    public static IMenu GetMenu(string menuTypeName)
    {
        foreach (IMenu menu in Instance.transform.GetComponentsInChildren<IMenu>(true))
        {
            // Uses exact, case-sensitive string equality.
            if (menu.name == menuTypeName)
            {
                return menu;
            }
        }
        return null;
    }
    public static T OpenMenu<T>(BinaryReader reader = null, SerializationContext ctx = null) where T : IMenu
    {
        T menu = GetMenu<T>();
        if (menu == null)
        {
            Debug.LogWarning($"GuiController could not find menu of type \"{typeof(T).Name}\"");
            return default;
        }
        menu.Open(reader, ctx);
        return menu;
    }
    public static IMenu OpenMenu(string menuTypeName, BinaryReader reader)
    {
        IMenu menu = GetMenu(menuTypeName);
        if (menu == null)
        {
            Debug.LogWarning($"GuiController could not find menu of type \"{menuTypeName}\"");
            return null;
        }
        menu.Open(reader);
        return menu;
    }
    public static bool IsMenuOpen<T>() where T : IMenu
    {
        T menu = GetMenu<T>();
        // A missing menu counts as not open.
        return menu?.IsOpen() ?? false;
    }
    public static void CloseMenu<T>() where T : IMenu
    {
        T menu = GetMenu<T>();
        menu?.Close();
    }

    public static void CloseAllMenus(IMenu except) => CloseAllMenus(new IMenu[] { except });
    public static void CloseAllMenus(IEnumerable<IMenu> except = null)
    {
        foreach (IMenu menu in GetActiveMenus())
        {
            // Menus listed in except stay open, and a null except closes them all. The single-menu
            // overload wraps its argument in a one-element array.
            if (except == null || !except.Contains(menu))
            {
                menu.Close();
            }
        }
    }

    public static void AddMessage(string message, string tags) => Instance.MessageManager.AddMessage(message, tags);
}
