using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Keeps the server and game messages and shows them in the play screen's message list; a list
/// handed over again, after the screen was rebuilt, gets every message so far.
/// </summary>
public class MessageManager
{
    private VisualElement messageList;
    private readonly List<MessageLabel> messages = new List<MessageLabel>();

    public void SetMessageList(VisualElement list)
    {
        messageList = list;
        foreach (var label in messages)
            messageList.Add(label);
    }

    public void AddMessage(string message, string tags)
    {
        var label = new MessageLabel(message, tags ?? string.Empty);
        messages.Add(label);
        messageList?.Add(label);
    }
}
