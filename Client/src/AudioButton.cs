/*
 * A UI Toolkit button, declarable in UXML, that plays a sound through Gui.PlaySound when it is
 * clicked and when the mouse moves over it. It falls back to Gui's default clips when no clip
 * attribute is set, and it varies the pitch randomly by PitchVariation.
 */
using UnityEngine;
using UnityEngine.UIElements;

[UxmlElement]
public partial class AudioButton : 
Button
{
    [UxmlAttribute]
    private AudioClip ClickSound { get; set; }
    [UxmlAttribute]
    private AudioClip HoverSound { get; set; }
    [UxmlAttribute]
    private float PitchVariation { get; set; }

    public AudioButton()
    {
#pragma warning disable UIEVT004
        clicked += () =>
        {
            if (ClickSound == null)
            {
                Gui.PlaySound(Gui.DefaultButtonClickSound, PitchVariation);
            }
            else
            {
                Gui.PlaySound(ClickSound, PitchVariation);
            }
        };
        RegisterCallback<MouseOverEvent>((MouseOverEvent args) =>
        {
            if (HoverSound == null)
            {
                Gui.PlaySound(Gui.DefaultButtonHoverSound, PitchVariation);
            }
            else
            {
                Gui.PlaySound(HoverSound, PitchVariation);
            }
        });
#pragma warning restore
    }
}
