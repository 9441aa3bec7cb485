/*
 * Handles name-and-password login: Awake fills the fields from PlayerPrefs and checks the client
 * against the backend, and TryLogin signs in with the field contents.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoginUser : MonoBehaviour
{
    public void TryLogin()
    {
        BackendManager.SignIn(_usernameField.text, _passwordField.text,
            () =>
            {
                // On success only the username is remembered, and any stored password is removed
                // from PlayerPrefs.
                PlayerPrefs.SetString("username", _usernameField.text);
                PlayerPrefs.DeleteKey("password");
            },
            delegate(string msg)
            {
                SystemMessage.SendSystemMessage("Message", "Login Failed: " + msg, "OK");
            });
    }

    [SerializeField] InputField _usernameField;
    [SerializeField] InputField _passwordField;

    void Awake()
    {
        if (PlayerPrefs.HasKey("username")) _usernameField.text = PlayerPrefs.GetString("username");
        if (PlayerPrefs.HasKey("password")) _passwordField.text = PlayerPrefs.GetString("password");

        // Log to server to verify API
        BackendHttpsRequests.CheckClient("d55354de35eb75978c7fa23cfbcffb5c6287c9d7a91c747c96c1ea568b6b2f66",
				0,
				resp =>
				{
					// Only a failed check is reported, as a logged error; request errors go to an
					// empty handler.
					if (!resp.Success)
					{
						Debug.LogError($"Client API does not match server");
					}
				},
				err => { },
				we => false);
    }

    void Start()
    {
        // Invoke looks the method up by name on this component once the two seconds have passed.
        Invoke("TryLoginWithSteam", 2.0f);
    }
}
