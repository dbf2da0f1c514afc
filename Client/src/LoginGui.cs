/*
 * Runs the login screen. It restores the last username, sends the username and password to the
 * login API when Enter or the login button is pressed, and on success hides itself and connects to
 * the world server with the returned token. The inputs are disabled while a request is pending,
 * and OnLoginResponse enables them again when it finishes. Escape quits the client.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using VoidKingdoms;
using VoidKingdoms.Account;

public class LoginGui : SingletonGui<LoginGui>
{
	[SerializeField] private AudioClip openSound;

	[SerializeField] private AudioClip loginSuccessSound;

	[SerializeField] private AudioClip loginFailSound;

	private TextField usernameInputField;

	private TextField passwordInputField;

	private Label loginMessageLabel;

	private Button loginButton;

	private Button registerButton;

	private Button quitButton;

	private Label versionLabel;

	[SerializeField]
	private bool developerAutoLogin = false;

	/// <summary>
	/// JsonUtility fills public fields by name, so these field names must match the keys in the
	/// server's JSON reply.
	/// </summary>
	[System.Serializable]
	public class LoginResult
	{
		public bool Success;

		public string Message;

		public Token Token;
	}

	private void OnEnable()
	{
		usernameInputField = Q<TextField>("UsernameInput");
		// The username is saved on every change, so the next open restores the last one typed.
		usernameInputField.value = PlayerPrefs.GetString("login-username", "");
		usernameInputField.RegisterValueChangedCallback(e => PlayerPrefs.SetString("login-username", e.newValue));
		usernameInputField.RegisterCallback<KeyDownEvent>(e =>
		{
			// Registering in the trickle-down phase handles Enter before the text field itself
			// processes the key.
			if (e.keyCode is KeyCode.Return 
				or KeyCode.KeypadEnter)
			{
				TryLogin();
			}
		}, TrickleDown.TrickleDown);
		
		passwordInputField = Q<TextField>("PasswordInput");
		passwordInputField.RegisterCallback<KeyDownEvent>(e =>
		{
			if (e.keyCode is KeyCode.Return
				or KeyCode.KeypadEnter)
			{
				TryLogin();
			}
		}, TrickleDown.TrickleDown);

		loginMessageLabel = Q<Label>("LoginMessage");

		loginButton = Q<Button>("LoginButton");
		loginButton.clicked += TryLogin;

		registerButton = Q<Button>("RegisterButton");
		registerButton.clicked += () =>
		{
			Application.OpenURL(VKClient.RegisterUrl);
		};

		quitButton = Q<Button>("QuitButton");
		quitButton.clicked += TryQuit;

		versionLabel = Q<Label>("VersionLabel");
		versionLabel.text = ApplicationVersion.String;

		// When a username was restored, focus goes straight to the password field.
		if (!string.IsNullOrWhiteSpace(usernameInputField.value))
		{
			passwordInputField.Focus();
		}
		
		PlaySound(openSound, 0);
	}

	public override void OnEscape()
	{
		VKClient.Quit();
	}

	private void SetLoginInteractable(bool interactable)
	{
		usernameInputField.SetEnabled(interactable);
		passwordInputField.SetEnabled(interactable);
		loginButton.SetEnabled(interactable);
	}

	private void TryLogin()
	{
		// Whitespace-only input counts as empty. In that case nothing is sent and the inputs stay
		// enabled.
		if (string.IsNullOrWhiteSpace(usernameInputField.value) ||
		    string.IsNullOrWhiteSpace(passwordInputField.value))
		{
			// Give an error
			loginMessageLabel.text = "Please enter a username and password.";
			return;
		}

		// The inputs stay disabled until OnLoginResponse finishes, so a second Enter or click
		// can't start another request while one is pending.
		SetLoginInteractable(false);

		loginMessageLabel.text = "Logging in...";

		WWWForm form = new WWWForm();
		form.AddField("password", passwordInputField.value);
		
		// The username is put, escaped, into the URL through the format placeholder, while the
		// password goes in the POST body.
		var request = UnityWebRequest.Post(string.Format(VKClient.LoginApiUrl, System.Uri.EscapeDataString(usernameInputField.value)), form);
		StartCoroutine(OnLoginResponse(request));
	}

	private IEnumerator OnLoginResponse(UnityWebRequest request)
	{
		yield return request.SendWebRequest();

		// On a transport or HTTP failure, the body is not parsed, and only the request's error
		// text is shown.
		if (request.result != UnityWebRequest.Result.Success)
		{
			loginMessageLabel.text = "Error: " + request.error;
		}
		else
		{
			// Get the json
			var result = JsonUtility.FromJson<LoginResult>(request.downloadHandler.text);
			loginMessageLabel.text = result.Message;

			if (result.Success)
			{
				// Login to the world server
				Hide();
				PlaySound(loginSuccessSound, 0);
				yield return VKClient.ConnectAsync(result.Token.Key);
			}
			else
			{
				PlaySound(loginFailSound, 0);
			}
		}

		// Disposal and re-enabling run after every outcome, so a failed attempt can be tried
		// again.
		request.Dispose();

		SetLoginInteractable(true);
	}

	private void TryQuit()
	{
		Application.Quit();
	}
}
