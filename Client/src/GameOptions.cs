/*
 * Exposes game, graphics and audio settings as a lazily built list of options, each bound to a
 * live engine value. The binding is a getter that supplies the initial value and a setter
 * callback. The list is built on first access to Options, which reads the current camera, GUI,
 * screen, post-processing and mixer values, so those objects must exist by then. Assigning an
 * option's CurrentValue runs its callback, which writes straight into the engine, and then saves
 * the value to PlayerPrefs. LoadPreferences replays saved values through the same path to apply
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;

public class GameOptions
{
    private static GameOptions instance;
    private List<Option> options;

    /// <summary>
    /// Created on first access and then reused for every later call.
    /// </summary>
    public static GameOptions Instance => instance ?? (instance = new GameOptions());

    private static float CameraFieldOfView { get => Camera.main.fieldOfView; set => Camera.main.fieldOfView = value; }
    private static float CameraRotateRate { get => CameraController.Instance.RotateRate; set => CameraController.Instance.RotateRate = value; }
    private static float CameraZoomRate { get => CameraController.Instance.ZoomRate; set => CameraController.Instance.ZoomRate = value; }

    /// <summary>
    /// The getter falls back to 1 when no Gui instance exists yet.
    /// </summary>
    private float GuiScale { get => Gui.Instance?.GuiScale ?? 1f; set => Gui.Instance.GuiScale = value; }

    /// <summary>
    /// On enable, uses the display's full resolution; on disable, a window at half each dimension,
    /// e.g. 1920x1080 becomes 960x540.
    /// </summary>
    private bool FullScreenEnabled { get => Screen.fullScreen; set {
        if (value)
            Screen.SetResolution(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height, true);
        else
            Screen.SetResolution(Screen.mainWindowDisplayInfo.width / 2, Screen.mainWindowDisplayInfo.height / 2, false);
    } }

    /// <summary>
    /// Writes to the volume's shared profile asset, so the change reaches everything using that
    /// profile.
    /// </summary>
    private bool BloomEnabled { get => CameraController.Instance.GetComponent<PostProcessVolume>().sharedProfile.GetSetting<Bloom>().enabled.value; set => CameraController.Instance.GetComponent<PostProcessVolume>().sharedProfile.GetSetting<Bloom>().enabled.value = value; }
    private bool ChromaticAberrationEnabled { get => CameraController.Instance.GetComponent<PostProcessVolume>().sharedProfile.GetSetting<ChromaticAberration>().enabled.value; set => CameraController.Instance.GetComponent<PostProcessVolume>().sharedProfile.GetSetting<ChromaticAberration>().enabled.value = value; }

    /// <summary>
    /// Maps a linear 0–1 level to mixer units as 20·ln(value): 1 gives 0, and 0.001 gives about
    /// -138. The option's minimum of 0.001 keeps the log finite.
    /// </summary>
    public void SetVolumeLevel(string channel, float value) => VKClient.AudioMixer.SetFloat(channel, Mathf.Log(value) * 20);
    /// <summary>
    /// Inverse of SetVolumeLevel via exp(level/20); returns 0 when the mixer has no exposed
    /// parameter with that name.
    /// </summary>
    public float GetVolumeLevel(string channel) => VKClient.AudioMixer.GetFloat(channel, out var level) ? Mathf.Exp(level / 20) : 0;

    public IReadOnlyList<Option> Options
    {
        get
        {
            // Built once; later calls return the same list, whose initial values stay those read
            // at this moment.
            if (options == null)
            {
                options = new List<Option>
                {
                    // Since these settings are assigned directly to the delegate properties,
                    // we don't need to do anything in response to the value changing - it's already saved, persisted, and applied automatically.
                    TypedOption<float, FloatOption>.New("Game", "Camera", "Field of View", "The angle in degrees describing the vertical field of view of the main camera", CameraFieldOfView, v => CameraFieldOfView = v).Min(60).Max(120).Step(1),
                    TypedOption<float, FloatOption>.New("Game", "Camera", "Rotation Rate", "The speed at which your input translates to main camera angle change", CameraRotateRate, v => CameraRotateRate = v).Min(0.01f).Max(3).Step(0.01f),
                    TypedOption<float, FloatOption>.New("Game", "Camera", "Zoom Rate", "The speed at which your input translates to main camera zoom change", CameraZoomRate, v => CameraZoomRate = v).Min(0.01f).Max(2).Step(0.01f),
                    TypedOption<float, FloatOption>.New("Game", "Interface", "GUI Scale", "The scale of the interface elements on your screen.", GuiScale, v => GuiScale = v).Min(0.5f).Max(3).Step(0.125f),

                    TypedOption<bool, BooleanOption>.New("Graphics", "Display", "Full Screen", "Whether the game should be displayed as a full screen application or windowed", FullScreenEnabled, v => FullScreenEnabled = v),
                    TypedOption<bool, BooleanOption>.New("Graphics", "Post-processing", "Bloom", "Whether the bloom post-processing effect should be enabled", BloomEnabled, v => BloomEnabled = v),
                    TypedOption<bool, BooleanOption>.New("Graphics", "Post-processing", "Chromatic Aberration", "Whether the chromatic abberation post-processing effect should be enabled", ChromaticAberrationEnabled, v => ChromaticAberrationEnabled = v)
                };

                // Adds one volume option per mixer group matched by an empty path, using the group
                // name as the exposed mixer parameter name.
                foreach (var group in VKClient.AudioMixer.FindMatchingGroups(""))
                    options.Add(TypedOption<float, FloatOption>
                        .New("Audio", "Volume", group.name, $"Adjusts the {group.name} volume.", GetVolumeLevel(group.name), v => SetVolumeLevel(group.name, v))
                        .Min(0.001f).Max(1).Step(0.01f));
            }

            return options;
        }
    }

    /// <summary>
    /// Returns null when no option matches, or the first match if several share the same three
    /// names.
    /// </summary>
    public Option GetOption(string category, string subcategory, string name) => Options.FirstOrDefault(o => o.Category == category && o.Subcategory == subcategory && o.Name == name);

    /// <summary>
    /// Each load assigns CurrentValue, so the saved value is applied through the callback and then
    /// written back to PlayerPrefs.
    /// </summary>
    public void LoadPreferences()
    {
        foreach (var option in Options)
            option.LoadPreference();
    }
}
