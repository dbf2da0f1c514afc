/*
 * Shows the dialogue screen over a blurred copy of the game view, with one button per dialogue
 * option and a short list of recent messages. Each frame, Update renders the main camera into a
 * half-resolution texture and blurs it in place, and the background shows that texture. OnOpen
 * reads the options from the stream. Clicking an option echoes the choice as a player message and
 * sends the option's keyword back as a unit interaction. Opening hides PlayGui and closing shows
 * it again.
 */
using MagnaliumEngine;
using MagnaliumEngine.Data;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Commands;

public class DialogueGui : SingletonGui<DialogueGui>
{
    /// <summary>
    /// This caps how many messages messageList holds. PushGameMessage removes the oldest ones
    /// beyond it.
    /// </summary>
    [SerializeField]
    private int maxMessageDisplayCount = 12;

    private RenderTexture blurRenderTexture;
    private VisualElement background;
    private VisualElement optionContainer;
    private Material blurMaterial;
    private ScrollView messageScrollView;
    private VisualElement messageList;

    public int MaxMessageDisplayCount => maxMessageDisplayCount;
    
    private void Start()
    {
        VKClient.Client.MessageReceived += PushGameMessage;
    }

    private void OnEnable()
    {
        optionContainer = Q<VisualElement>("OptionsContainer");
        optionContainer.Clear();

        // The texture is half the screen's width and height, so the camera render and the blur
        // work on a quarter of the pixels: 1920x1080 gives 960x540.
        blurRenderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 32);

        background = Q<VisualElement>("Background");
        background.style.backgroundImage = new StyleBackground(new Background()
        {
            renderTexture = blurRenderTexture
        });

        blurMaterial = new Material(Shader.Find("Blur"));

        messageScrollView = Q<ScrollView>("MessageScrollView");
        messageList = Q<VisualElement>("MessageList");
        messageList.Clear();

        // The play HUD stays hidden while the dialogue is open, and OnDisable shows it again.
        SingletonGui<PlayGui>.Hide();
    }

    private void OnDisable()
    {
        SingletonGui<PlayGui>.Show();
        // OnEnable makes a new texture and material on every open.
        Destroy(blurRenderTexture);
        Destroy(blurMaterial);
    }

    protected override void OnOpen(BinaryReader reader, SerializationContext ctx)
    {
        // The menu supplies the options plus the provider id and interaction name used when one of
        // them is clicked.
        var menu = new DialogueGuiData();
        menu.Deserialize(reader, ctx);

        optionContainer.Clear();

        foreach (var option in menu.Options)
        {
            var optionButton = new AudioButton();
            optionButton.text = option.Label;
            optionButton.AddToClassList("button-wide-2");
            optionButton.AddToClassList("flex");

            // Each lambda captures its own option, because the foreach variable is new on each
            // pass, so every button sends its own keyword.
            optionButton.RegisterCallback<ClickEvent>(async click =>
            {
                click.StopPropagation();

                // With no control unit, the echoed line starts with "You:".
                var message = $"{VKClient.GetControlUnit()?.Name ?? "You"}: {option.Label}";
                PushGameMessage(message, "dialogue-player");
                Gui.AddMessage(message, "dialogue-player");
                
                // The server gets the option's keyword as the payload, not the label shown on the
                // button.
                await VKClient.SendUnitInteraction(
                    menu.DialogueProviderId,
                    menu.InteractionName, 
                    writer => writer.Write(option.Keyword));
            });

            optionContainer.Add(optionButton);
        }
    }

    public override void OnEscape()
    {
        Hide();
    }

    // Update is called once per frame
    void Update()
    {
        // The camera renders into the texture, and its target is then reset to null so normal
        // rendering to the screen carries on.
        Camera.main.targetTexture = blurRenderTexture;
        Camera.main.Render();
        Camera.main.targetTexture = null;

        Blur(blurRenderTexture, 4);
    }

    /// <summary>
    /// Ping-pongs between the source and a temporary texture. Each pass blurs source into temp and
    /// temp back into source, so four passes apply the material eight times and leave the result in
    /// source.
    /// </summary>
    void Blur(RenderTexture source, int iterations)
    {
        var temp = RenderTexture.GetTemporary(source.width, source.height);

        for (int i = 0; i < iterations; i++)
        {
            Graphics.SetRenderTarget(temp);
            GL.Clear(false, true, Color.black);
            Graphics.Blit(source, temp, blurMaterial);

            Graphics.SetRenderTarget(source);
            GL.Clear(true, true, Color.black);
            Graphics.Blit(temp, source, blurMaterial);
        }

        RenderTexture.ReleaseTemporary(temp);
    }

    public void PushGameMessage(string message, string tags)
    {
        var label = new MessageLabel(message, tags);
        messageList.Add(label);

        // Coroutines need an active GameObject, so a message pushed while the screen is inactive
        // is added without the fade or scroll.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(AnimateLabel(label));
            StartCoroutine(AnimateScroller());
        }
        
        // A loop is used because the count can be over the cap by more than one. The removal picks
        // the earliest Timestamp, so with a cap of 12, the 13th message removes the first one.
        while (messageList.childCount > MaxMessageDisplayCount)
        {
            // Remove the oldest message
            messageList.Children().OfType<MessageLabel>().OrderBy(m => m.Timestamp).First().RemoveFromHierarchy();
        }
    }

    IEnumerator AnimateLabel(Label messageLabel)
    {
        var fadeInRate = 3f;
        var alpha = 0f;

        // Alpha rises by 3 per second and is clamped at 1, so the fade takes about a third of a
        // second.
        while (alpha < 1f)
        {
            alpha += fadeInRate * Time.deltaTime;
            if (alpha > 1f)
            {
                alpha = 1f;
            }
            
            messageLabel.style.opacity = alpha;

            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator AnimateScroller()
    {
        // Waiting to the end of the frame lets the scroller's highValue include the new label
        // before the view scrolls toward it at 64 units per second.
        yield return new WaitForEndOfFrame();

        while (messageScrollView.verticalScroller.value < messageScrollView.verticalScroller.highValue)
        {
            messageScrollView.verticalScroller.value += Time.deltaTime * 64f;

            yield return new WaitForEndOfFrame();
        }
    }
}
