/*
 * Runs a menu with three keyword pickers that is filled from a server message and sends the chosen
 * keywords back as an activation of the entity it was opened for. OnOpen reads the entity id and
 * three string lists, then passes each list to its KeywordSelector. Each selector shows its
 * options when clicked and keeps the picked keyword on its SelectedKeywordOption. The Activate
 * click reads those three picks. PopulateOptions relies on fields bound in Initialize, so the
 * OnEnable setup must happen before OnOpen fills the lists.
 */
using System.IO;
using MagnaliumEngine.Data;
using UnityEngine.UIElements;
using VoidKingdoms.Game;

public class WorldKeywordsMenu : MenuBase<WorldKeywordsMenu>
{
    private KeywordSelector keywordSelectorA;
    private KeywordSelector keywordSelectorB;
    private KeywordSelector keywordSelectorC;
    private Button cancelButton;
    private Button activateButton;
    public EntityId NexusId { get; private set; }
    public KeywordLists KeywordLists { get; private set; } = new();
    
    private void OnEnable()
    {
        var root = GetComponent<UIDocument>().rootVisualElement;
        keywordSelectorA = root.Q<KeywordSelector>("KeywordSelectorA");
        keywordSelectorB = root.Q<KeywordSelector>("KeywordSelectorB");
        keywordSelectorC = root.Q<KeywordSelector>("KeywordSelectorC");
        cancelButton = root.Q<Button>("CancelButton");
        cancelButton.RegisterCallback<ClickEvent>(click =>
        {
            gameObject.SetActive(false);
        });
        activateButton = root.Q<Button>("ActivateButton");
        activateButton.RegisterCallback<ClickEvent>(click =>
        {
            // The payload is a WorldKeywords built from the three picks in A, B, C order. A slot
            // the user never picked has a null Keyword and is sent as an empty string. The menu is
            // hidden after sending, whatever was chosen.
            VKClient.SendUnitInteraction(NexusId, nameof(Portal.Activate), writer =>
            {
                // Send keywords
                new WorldKeywords(keywordSelectorA.SelectedKeywordListOption.Keyword ?? "",
                    keywordSelectorB.SelectedKeywordListOption.Keyword ?? "",
                    keywordSelectorC.SelectedKeywordListOption.Keyword ?? "").Serialize(writer);
            });
            gameObject.SetActive(false);
        });
        keywordSelectorA.Initialize();
        keywordSelectorB.Initialize();
        keywordSelectorC.Initialize();
    }

    protected override void OnOpen(BinaryReader reader, SerializationContext ctx)
    {
        // The Clear calls make sure all three lists start empty, whatever the constructor puts in
        // them.
        KeywordLists = new KeywordLists();
        KeywordLists.ListA.Clear();
        KeywordLists.ListB.Clear();
        KeywordLists.ListC.Clear();
        
        // The read order must match the message layout: the entity id, then each list as an Int32
        // count followed by that many strings. For example, a count of 2 reads two strings. A zero
        // or negative count reads none.
        NexusId = EntityId.Deserialize(reader);
        var countA = reader.ReadInt32();
        for (var i = 0; i < countA; i++)
        {
            KeywordLists.ListA.Add(reader.ReadString());
        }
        var countB = reader.ReadInt32();
        for (var i = 0; i < countB; i++)
        {
            KeywordLists.ListB.Add(reader.ReadString());
        }
        var countC = reader.ReadInt32();
        for (var i = 0; i < countC; i++)
        {
            KeywordLists.ListC.Add(reader.ReadString());
        }
        
        UpdateKeywordLists();
    }

    private void UpdateKeywordLists()
    {
        keywordSelectorA.PopulateOptions(KeywordLists.ListA);
        keywordSelectorB.PopulateOptions(KeywordLists.ListB);
        keywordSelectorC.PopulateOptions(KeywordLists.ListC);
    }
}

[UxmlElement]
public partial class KeywordSelector : VisualElement
{
    private KeywordListOption selectedKeywordOption;
    private VisualElement keywordOptions;
    public KeywordListOption SelectedKeywordListOption => selectedKeywordOption;

    public void Initialize()
    {
        // Both elements are found by name among this element's children. PopulateOptions and
        // ShowKeywordOptions use them, so Initialize must run first.
        selectedKeywordOption = this.Q<KeywordListOption>("SelectedKeywordOption");
        keywordOptions = this.Q<VisualElement>("KeywordOptions");
        keywordOptions.style.visibility = Visibility.Hidden;
        selectedKeywordOption.RegisterCallback<ClickEvent>(click =>
        {
            keywordOptions.style.visibility = Visibility.Visible;
        });
    }

    public void PopulateOptions(System.Collections.Generic.List<string> keywords)
    {
        // Old options are removed so that reopening the menu does not stack new options under the
        // old ones. Clicking an option copies its keyword to the selected slot and hides the list.
        keywordOptions.Clear();
        keywords.ForEach(keyword =>
        {
            var option = new KeywordListOption(keyword);
            option.RegisterCallback<ClickEvent>(click =>
            {
                selectedKeywordOption.text = option.Keyword;
                selectedKeywordOption.Keyword = option.Keyword;
                keywordOptions.style.visibility = Visibility.Hidden;
            });
            
            keywordOptions.Add(option);
        });
        // The selection is reset to a placeholder with a null Keyword, so an earlier pick is not
        // reused.
        selectedKeywordOption.text = "Select One...";
        selectedKeywordOption.Keyword = null;
    }

    public void ShowKeywordOptions()
    {
        keywordOptions.style.visibility = Visibility.Visible;
    }
}

[UxmlElement]
public partial class KeywordListOption : Button
{
    public string Keyword { get; set; }

    public KeywordListOption()
    {
    }
    
    public KeywordListOption(string keyword)
    {
        // The button label and the stored keyword both take the same value.
        text = Keyword = keyword;
    }
}
