/*
 * Gives each single-instance screen static Show, Hide and Toggle over its GameObject's active
 * state. It also implements IGui, so the same screen can be opened by name with server data. Open
 * activates the object before calling OnOpen, so the override runs on an active object. Close only
 * deactivates it.
 */
using System.IO;
using MagnaliumEngine.Data;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// A screen with one instance, shown by activating its GameObject and hidden by deactivating it.
/// </summary>
public abstract class SingletonGui<T> : Singleton<T>, IGui where T : SingletonGui<T>
{
    public static bool IsActive => Instance != null && Instance.gameObject.activeInHierarchy;

    public static void Show() => Instance.gameObject.SetActive(true);
    public static void Hide() => Instance.gameObject.SetActive(false);
    /// <summary>
    /// Toggle flips activeSelf, the object's own flag, whereas IsActive also needs every parent to
    /// be active.
    /// </summary>
    public static void Toggle() => Instance.gameObject.SetActive(!Instance.gameObject.activeSelf);

    protected TElement Q<TElement>(string name) where TElement : VisualElement => GetComponent<UIDocument>().rootVisualElement.Q<TElement>(name);

    protected static void PlaySound(AudioClip audioClip, float pitchVariation) => Gui.PlaySound(audioClip, pitchVariation);

    public void Open(BinaryReader reader, SerializationContext ctx)
    {
        gameObject.SetActive(true);
        OnOpen(reader, ctx);
    }

    public void Close() => gameObject.SetActive(false);

    protected virtual void OnOpen(BinaryReader reader, SerializationContext ctx) { }

    public abstract void OnEscape();
}
