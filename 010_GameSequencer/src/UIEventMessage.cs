/*
 * Shows the head of the GM request queue for this portrait's client while the local client is in
 * GM mode, and hides itself otherwise. Each UpdateStatus compares the head request's id with the
 * one being shown. A new id activates the object, while a dirty request only refreshes the text,
 * and both call OnPresented. Accept and Decline resolve the shown request, hide the message and
 * recheck the queue after a short delay.
 */
using System.Collections.Generic;
using Bounce.Singletons;
using UnityEngine;
using TMPro;

public class UIEventMessage : MonoBehaviour
{
    [SerializeField] private UIClientPortrait _portrait;
    [SerializeField] private TextMeshProUGUI _text;
    private GmRequestGuid _currentRequest;
    /// <summary>
    /// Evaluated anew on every access. It is null when the manager has no instance or has no queue
    /// for this client.
    /// </summary>
    private IReadOnlyList<IGmRequest> _requestQueue =>
        SimpleSingletonBehaviour<GmRequestManager>.HasInstance
            && SimpleSingletonBehaviour<GmRequestManager>.Instance.TryGetRequestQueue(_portrait.ClientId,
                out IReadOnlyList<IGmRequest> requests)
            ? requests
            : null;
    private float _recheckRequestQueueDelay = 0.2f;
    
    public void UpdateStatus()
    {
        CheckGmRequestStatus();
    }

    private void CheckGmRequestStatus()
    {
        if (LocalClient.IsInGmMode && _requestQueue != null && _requestQueue.Count > 0)
        {
            IGmRequest req = _requestQueue[0];
            // Comparing ids keeps text updates and OnPresented from running every poll for the
            // same request.
            if (_currentRequest != req.Id)
            {
                Enable(req);
                _text.text = req.BodyText;
                req.OnPresented();
            }
            else if (req.IsDirty)
            {
                _text.text = req.BodyText;
                req.OnPresented();
            }
        }
        else
        {
            Disable();
        }
    }

    private void Enable(IGmRequest req)
    {
        _currentRequest = req.Id;
        gameObject.SetActive(true);
    }

    private void Disable()
    {
        // Reset to a default id so the next check treats any head request as new.
        _currentRequest = new GmRequestGuid();
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    public void Accept()
    {
        // The request resolved is the stored _currentRequest, not necessarily the queue head at
        // click time.
        if (_requestQueue == null || _requestQueue.Count == 0)
        {
            return;
        }
        
        GmRequestManager.ResolveGMRequest(_currentRequest, (int)GmRequestResolution.Result_Approved);
        Disable();
        // Invoked by method name after _recheckRequestQueueDelay seconds, so renaming
        // CheckGmRequestStatus breaks this call silently.
        Invoke("CheckGmRequestStatus", _recheckRequestQueueDelay);
    }

    public void Decline()
    {
        if (_requestQueue == null || _requestQueue.Count == 0)
        {
            return;
        }
        
        GmRequestManager.ResolveGMRequest(_currentRequest, (int)GmRequestResolution.Result_Rejected);
        Disable();
        Invoke("CheckGmRequestStatus", _recheckRequestQueueDelay);
    }

    public void Focus()
    {
        // After Disable this holds the default id, and it is passed on unchanged.
        GmRequestGuid currentRequestId = _currentRequest;
        if (SimpleSingletonBehaviour<GmRequestManager>.HasInstance)
        {
            SimpleSingletonBehaviour<GmRequestManager>.Instance.Focus(currentRequestId);
        }
    }
}
