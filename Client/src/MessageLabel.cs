/*
 * A label that ignores picking and records its UTC creation time. The text-and-tags constructor
 * splits the tags on spaces and adds one "tag-" class per tag, so "warn chat" adds tag-warn and
 * tag-chat.
 */
using System;
using UnityEngine.UIElements;

[UxmlElement]
public partial class MessageLabel :
Label
{
    public DateTime Timestamp { get; private set; }

    public MessageLabel()
    {
        Timestamp = DateTime.UtcNow;
        pickingMode = PickingMode.Ignore;
    }
    public MessageLabel(string text, string tags) :
    base(text)
    {
        Timestamp = DateTime.UtcNow;
        pickingMode = PickingMode.Ignore;

        string[] individualTags = tags.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        foreach (string tag in individualTags)
        {
            AddToClassList("tag-" + tag);
        }
    }
}
