/*
 * The pause screen shown on Escape during play. OnEnable finds each button by its element name,
 * wires its click to a handler, writes the application version into a label and plays the open
 * sound. Resume and Options both hide this screen and show PlayGui again, and Options then opens
 * the options menu. Log out and Quit hand off to VKClient.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// User interface shown when the player presses the Escape key during gameplay.
/// </summary>
public class QuitGui : SingletonGui<QuitGui>
{
    /// <summary>
    /// Sound effect played when the Quit UI opens.
    /// </summary>
    [SerializeField]
    private AudioClip openSound;

    private Button resumeButton;

    private Button optionsButton;

    private Button websiteButton;

    private Button logOutButton;

    private Button quitButton;

    private Label versionLabel;

    /// <summary>
    /// Unity calls this method when the object becomes enabled and active.
    /// https://docs.unity3d.com/ScriptReference/UIElements.UIDocument.html
    /// </summary>
    private void OnEnable()
    {
        this.resumeButton = this.Q<Button>("ResumeButton");
        this.resumeButton.clicked += OnResumeButtonClicked;

        this.optionsButton = this.Q<Button>("OptionsButton");
        this.optionsButton.clicked += OnOptionsButtonClicked;

        this.websiteButton = this.Q<Button>("WebsiteButton");
        this.websiteButton.clicked += OnWebsiteButtonClicked;

        this.logOutButton = this.Q<Button>("LogOutButton");
        this.logOutButton.clicked += OnLogOutButtonClicked;

        this.quitButton = this.Q<Button>("QuitButton");
        this.quitButton.clicked += OnQuitButtonClicked;

        this.versionLabel = this.Q<Label>("VersionLabel");
        this.versionLabel.text = VoidKingdoms.ApplicationVersion.String;

        Gui.PlaySound(this.openSound, 0.1f);
    }

    public override void OnEscape()
    {
        // Escape here acts as Resume, so the key switches back and forth with PlayGui, whose
        // OnEscape shows this screen.
        OnResumeButtonClicked();
    }

    private void OnResumeButtonClicked()
    {
        SingletonGui<QuitGui>.Hide();
        SingletonGui<PlayGui>.Show();
    }

    private void OnOptionsButtonClicked()
    {
        // PlayGui is shown again before OptionsMenu.Open, so the options menu appears with PlayGui
        // showing rather than this screen.
        SingletonGui<QuitGui>.Hide();
        SingletonGui<PlayGui>.Show();
        OptionsMenu.Open();
    }

    private void OnWebsiteButtonClicked()
    {
        Application.OpenURL(VKClient.HomeUrl);
    }

    private void OnLogOutButtonClicked()
    {
        VKClient.LogOut();
        // Only this screen is hidden here; PlayGui is not shown again.
        SingletonGui<QuitGui>.Hide();
    }

    private void OnQuitButtonClicked()
    {
        VKClient.Quit();
    }
}
