using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Puts server and game messages into the play screen's message list; messages that come before
/// the list is known are kept until it is.
/// </summary>
public class MessageManager
{
    private VisualElement messageList;
    private readonly List<MessageLabel> pending = new List<MessageLabel>();

    public void SetMessageList(VisualElement list)
    {
        messageList = list;
        foreach (var label in pending)
            messageList.Add(label);
        pending.Clear();
    }

    public void AddMessage(string message, string tags)
    {
        var label = new MessageLabel(message, tags ?? string.Empty);
        if (messageList == null)
            pending.Add(label);
        else
            messageList.Add(label);
    }
}
