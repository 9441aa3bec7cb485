/*
 * Validates a registration form and submits it to the backend. ValidateUserName and ValidateEmail
 * ask the backend whether the name or email is taken and colour the field green or red. The
 * username result goes into _userNameValidated, which ValidateSubmitButton combines with non-empty
 * fields and matching passwords to enable submit. SubmitButtonClick signs up and, on success,
 * shows a welcome message whose OK closes the panel and clears every field.
 */
using UnityEngine;
using UnityEngine.UI;

using static BounceTools.Email;

public class UIRegisterUser : UIPanel
{
    [SerializeField] InputField _emailField;
    [SerializeField] InputField _usernameField;
    [SerializeField] InputField _passwordField;
    [SerializeField] InputField _passwordFieldConfirm;
    [SerializeField] Button _submitButton;

    /// <summary>
    /// Set only by the backend username check; it stays false until a name comes back as not taken.
    /// </summary>
    bool _userNameValidated;

    public void ValidateSubmitButton()
    {        
        // The button needs a validated username, all four fields filled and the two passwords
        // equal; e.g. matching passwords with an empty email still leave it disabled.
        var shouldBeInteractible = _userNameValidated;

        if (isFieldEmpty(_emailField))
            shouldBeInteractible = false;

        if (isFieldEmpty(_usernameField))
            shouldBeInteractible = false;

        if (isFieldEmpty(_passwordField))
            shouldBeInteractible = false;
        
        if (isFieldEmpty(_passwordFieldConfirm))
            shouldBeInteractible = false;

        // Compared exactly, so passwords that differ only in case or spaces count as different.
        if (_passwordField.text != _passwordFieldConfirm.text)
            shouldBeInteractible = false;

        _submitButton.interactable = shouldBeInteractible;
    }

    /// <summary>
    /// Checks only the email format, without a backend call: green background with black text when
    /// valid, calm red with white text when not.
    /// </summary>
    public void ProgressiveValidateEmail()
    {
        // Under three characters the field keeps its previous colour.
        if (_emailField.text.Length < 3)
            return;

        if (IsValid(_emailField.text))
        {
            _emailField.targetGraphic.color = BounceColors.green;
            _emailField.textComponent.CrossFadeColor(Color.black, 0.3f, true, false);
        }
        else
        {
            _emailField.targetGraphic.color = BounceColors.calmRed;
            _emailField.textComponent.CrossFadeColor(Color.white, 0.3f, true, false);
        }
    }
    
    public void ValidateEmail()
    {
        if (_emailField.text.Length < 3)
            return;

        // Only a well-formed email is sent to the backend; a malformed one is not recoloured here,
        // unlike in ProgressiveValidateEmail.
        if (IsValid(_emailField.text))
        {
            _emailField.targetGraphic.color = BounceColors.green;
            _emailField.textComponent.CrossFadeColor(Color.black, 0.3f, true, false);
        
            BackendHttpsRequests.EmailTaken(_emailField.text, response =>
            {
                // An unsuccessful response leaves the field green from the format check.
                if (!response.Success) return;
                if (response.Taken)
                {
                    _emailField.targetGraphic.color = BounceColors.calmRed;
                    _emailField.textComponent.CrossFadeColor(Color.white, 0.3f, true, false);
                }
                else
                {
                    _emailField.targetGraphic.color = BounceColors.green;
                    _emailField.textComponent.CrossFadeColor(Color.black, 0.3f, true, false);
                }
            }, WebLink.OnException);
        }
    }

    public void ValidateUserName()
    {
        // Names under three characters are not sent and leave _userNameValidated unchanged.
        if (_usernameField.text.Length < 3)
            return;

        BackendHttpsRequests.SigninNameTaken(_usernameField.text, response =>
        {
            // Only a free name re-runs ValidateSubmitButton; a taken name only recolours the
            // field.
            _userNameValidated = !response.Taken;
            if (!response.Taken)
            {
                _usernameField.targetGraphic.color = BounceColors.green;
                _usernameField.textComponent.CrossFadeColor(Color.black, 0.3f, true, false);
                ValidateSubmitButton();   
            }
            else
            {
                _usernameField.targetGraphic.color = BounceColors.calmRed;
                _usernameField.textComponent.CrossFadeColor(Color.white, 0.3f, true, false);
            }
        }, WebLink.OnException);
    }

    public void SubmitButtonClick()
    {
        // Sends the field contents as they are at click time; a failed signup shows the backend's
        // reason and keeps the form filled.
        BackendHttpsRequests.Signup(_emailField.text, _passwordField.text, _usernameField.text, response =>
        {
            if (response.Success)
            {
                SystemMessage.SendSystemMessage("Registration Successful!", "Welcome, " + _usernameField.text, "OK",
                    () =>
                    {
                        Close();
                    });
            }
            else
            {
                SystemMessage.SendSystemMessage("Message", response.Reason, "OK");
            }
        }, WebLink.OnException);
    }

    /// <summary>
    /// Clearing happens before the base close, so a reopened panel starts empty.
    /// </summary>
    public override void Close()
    {
        ClearAll();
        base.Close();
    }

    public void ClearAll()
    {
        _emailField.text = "";
        _usernameField.text = "";
        _passwordField.text = "";
        _passwordFieldConfirm.text = "";
    }

    #region Private Helpers

    /// <summary>
    /// Null or empty text counts as empty; whitespace alone does not.
    /// </summary>
    bool isFieldEmpty(InputField field)
    {
        return string.IsNullOrEmpty(field.text);
    }
    #endregion
}
