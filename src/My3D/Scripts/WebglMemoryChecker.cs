/*
 * Compares a stored used-memory figure against an out-of-memory limit and a lower warning
 * threshold. When the limit is exceeded, it logs the figure and shows a too-heavy popup for the
 * current player version. It also raises a static flag and fires any subscribed callbacks once,
 * after which they are cleared. The warning threshold fires its callbacks at most once, and only
 * while the out-of-memory flag is down. Checks run on demand through
 * ForceCheckOutOfMemoryAndReturnValue or in a loop through CheckMemoryCoroutine, which stops once
 * the flag is raised.
 */
using UnityEngine;
using System.Collections;

public class WebglMemoryChecker : MonoBehaviour
{
    /// <summary>
    /// Default out-of-memory limit, used whenever no override is passed to the check.
    /// </summary>
    private uint _maxSizeMemory = 1800u;
    private Callback _outOfMemoryReachCallback;
    /// <summary>
    /// Static, so it is shared by all instances, and nothing in this class sets it back to false.
    /// </summary>
    private static bool _outOfMemoryReached = false;
    private Callback _thresholdReachCallback;
    private static bool _thresholdReached = false; // Only call it one time since it's a console message and can get spammed
    private float _timeBetweenTwoChecks = 0.1f;
    private uint _currentUsedMemorySize;
    /// <summary>
    /// Replaced by each SubscribeThresholdMemoryEvent call.
    /// </summary>
    private uint _thresholdValue = 1200u;

    public static bool IsOutOfMemory
    {
        get { return _outOfMemoryReached; }
    }

    public uint LastUsedMemorySizeChecked
    {
        get { return _currentUsedMemorySize; }
    }

    void Start()
    {
    }

    /// <summary>
    /// A value of -1 keeps the 1800 default limit; any other value replaces that limit for this one
    /// check only.
    /// </summary>
    public bool ForceCheckOutOfMemoryAndReturnValue(int maxMemoryToCheck = -1)
    {
        CheckOutOfAndThresholdMemory(maxMemoryToCheck);
        return _outOfMemoryReached;
    }

    private IEnumerator CheckMemoryCoroutine()
    {
        YieldInstruction waitForFixedUpdate = new WaitForFixedUpdate();

        // The loop checks once, then waits. It ends after the check that raises the out-of-memory
        // flag.
        while (!_outOfMemoryReached)
        {
            CheckOutOfAndThresholdMemory();

            float maxTimeToWait = _timeBetweenTwoChecks;
            // Counts fixed updates until the interval has elapsed; for example, a 0.02
            // fixedDeltaTime with the 0.1 interval gives five FixedUpdate waits between checks.
            while (maxTimeToWait > 0)
            {
                yield return waitForFixedUpdate;
                maxTimeToWait -= Time.fixedDeltaTime;
            }
        }
    }

    private void CheckOutOfAndThresholdMemory(int overrideMaxMemory = -1)
    {
        // An override of -1 selects _maxSizeMemory; for example, an override of 1000 with 1500
        // used takes this branch. Any other negative override makes Convert.ToUInt32 throw an
        // OverflowException. The comparison is strict, so usage equal to the limit does not count.
        if (_currentUsedMemorySize > (overrideMaxMemory == -1 ? _maxSizeMemory : System.Convert.ToUInt32(overrideMaxMemory)))
        {
            Debug.LogError("Memory out of size detected " + _currentUsedMemorySize);
            // The popup is shown on every check that exceeds the limit, even when the callbacks
            // have already been cleared.
            DisplayOutOfMemoryMessage();
            _outOfMemoryReached = true;
            if (_outOfMemoryReachCallback != null)
            {
                Debug.Log("OutOfMemoryCallBack");
                _outOfMemoryReachCallback();
                // Clearing after invocation means each subscribed out-of-memory callback fires at
                // most once.
                ClearOutOfMemoryEvents();
            }
        }


        // The threshold check is skipped once out-of-memory has been raised, including by the
        // branch above during this same call.
        if (_thresholdReachCallback != null && !_thresholdReached && !_outOfMemoryReached && _currentUsedMemorySize > _thresholdValue)
        {
            Debug.LogWarning("Memory threshold detected " + _currentUsedMemorySize);
            _thresholdReachCallback();
            // Nulling the callback together with the static flag means the threshold warning
            // cannot fire again, even after a later subscription.
            _thresholdReachCallback = null;
            _thresholdReached = true;
        }
    }

    public void SubscribeOutOfMemoryEvent(Callback callback)
    {
        // += combines delegates, so several subscribers are invoked in order of subscription.
        _outOfMemoryReachCallback += callback;
    }

    public void ClearOutOfMemoryEvents()
    {
        _outOfMemoryReachCallback = null;
    }

    public void DisplayOutOfMemoryMessage(bool isMDZipSizeIsSameThanSDZipSize = false)
    {
        // The flag is raised here as well, so calling this method directly also stops
        // CheckMemoryCoroutine and makes IsOutOfMemory true.
        _outOfMemoryReached = true;

        // Show message adapted to My3d versions
        if (My3DplayerManager.Instance.IsExternalViewerVersion)
        {
            string messageKey = "";
            // The alternative message key is used only when the caller passes true and the page
            // URL contains M3VURL_PREFIX.
            if (isMDZipSizeIsSameThanSDZipSize && Application.absoluteURL.Contains(EditorConfigConst.M3VURL_PREFIX))
            {
                messageKey = "INTERNALM3PSYSAZA_TooHeavyToBeLoadedOnWebGLOpenOnFatClientOrReconvertIt";
            }
            else
            {
                messageKey = "INTERNALM3PSYSAZA_TooHeavyToBeLoadedOnWebGLOpenOnFatClient";
            }
            AbstractView.AbstractInstance.
                ShowMessagePopupStartWithGrayAndGreenButton("INTERNALM3PSYSAZA_OutOfMemoryExternalViewerTitle",
                messageKey,
                () =>
                {
                    Application.OpenURL(My3DplayerManager.Instance.GetDownloadLinkFromVersionControl(AppVersionControl.My3DViewerPC));
                }, "INTERNALM3PSYSAZA_OutOfMemoryExternalViewerDownloadClientButton",
                () =>
                {
                    string customUrlScheme = "my3dviewer:";
                    // The server falls back to DATAKITURL when no override URL is set.
                    string overrideServerUrl = string.IsNullOrEmpty(My3DplayerManager.Instance.OverrideServerUrl) ? EditorConfigConst.DATAKITURL : My3DplayerManager.Instance.OverrideServerUrl;
                    CustomSchemeParameters customSchemeParameters = new CustomSchemeParameters
                    {
                        type = "externalViewer",
                        publicationId = My3DplayerManager.Instance.PublicationId,
                        server = overrideServerUrl,
                        hideTreeView = My3DplayerManager.Instance.HideTreeView,
                        hideTools = My3DplayerManager.Instance.HideTools
                    };
                    // The custom scheme is followed directly by the JSON form of the parameters,
                    // with no URL encoding applied here.
                    string completeUrlScheme = customUrlScheme + JsonUtility.ToJson(customSchemeParameters);

                    Debug.Log("Open custom url " + completeUrlScheme);
                    Application.OpenURL(completeUrlScheme);
                }, "INTERNALM3PSYSAZA_OutOfMemoryExternalViewerOpenClientButton",
                true, true);
        }
        else if (My3DplayerManager.Instance.IsPreviewVersion)
        {
            string message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_TooHeavyFilePreview");
            message = Utils.ReplaceLinkWithUrl(message, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DownloadHeavyClientDocLink"), "");
            AbstractView.AbstractInstance.
                ShowMessagePopupStartWithGrayAndGreenButton("INTERNALM3PSYSAZA_TooHeavyFileTitle",
                message,
                () =>
                {
                    Application.OpenURL(My3DplayerManager.Instance.GetDownloadLinkFromVersionControl(AppVersionControl.My3DViewerPC));
                }, "INTERNALM3PSYSAZA_OutOfMemoryExternalViewerDownloadClientButton",
                () =>
                {
                    string customUrlScheme = "my3dviewer:";
                    // Unlike the external-viewer branch, the override URL is passed as-is, even
                    // when it is empty.
                    string overrideServerUrl = My3DplayerManager.Instance.OverrideServerUrl;
                    CustomSchemeParameters customSchemeParameters = new CustomSchemeParameters
                    {
                        type = "preview",
                        publicationId = My3DplayerManager.Instance.PublicationId,
                        server = overrideServerUrl,
                        hideTreeView = My3DplayerManager.Instance.HideTreeView,
                        hideTools = My3DplayerManager.Instance.HideTools
                    };
                    string completeUrlScheme = customUrlScheme + JsonUtility.ToJson(customSchemeParameters);
                    Application.OpenURL(completeUrlScheme);
                }, "INTERNALM3PSYSAZA_OutOfMemoryExternalViewerOpenClientButton",
                true, true);
        }
        else if(My3DplayerManager.Instance.IsGlobalVersion)
        {
            string message;
            if (GlobalModelManager.Instance.IsPremiumUser)
            {
                message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_TooHeavyFileGlobalPremium");
                message = Utils.ReplaceLinkWithUrl(message, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DownloadHeavyClientDocLink"), "");

                AbstractView.AbstractInstance.ShowMessagePopupSimpleButtonWithMessageString("INTERNALM3PSYSAZA_TooHeavyFileTitle", message, () =>
                {
                    My3DplayerManager.Instance.OpenGlobalScene();
                }, "INTERNALM3PSYSAZA_Close");
            }
            else
            {
                message = InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_TooHeavyFileGlobalFreemium");
                message = Utils.ReplaceLinkWithUrl(message, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_OptimizeFileLink"), "");
                // The link replacements run in order on the same string, each with its own third
                // argument ("", "0", "1").
                message = Utils.ReplaceLinkWithUrl(message, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_DownloadHeavyClientDocLink"), "0");
                message = Utils.ReplaceLinkWithUrl(message, InternalLangManager.Instance.GetString("INTERNALM3PSYSAZA_BuyMy3dplayerLink"), "1");

                AbstractView.AbstractInstance.ShowMessagePopupSimpleButtonWithMessageString("INTERNALM3PSYSAZA_TooHeavyFileTitle", message, () =>
                {
                    My3DplayerManager.Instance.OpenGlobalScene();
                }, "INTERNALM3PSYSAZA_Close");
            }
        }
    }

    /// <summary>
    /// The threshold value is overwritten on every subscription, so the value from the latest call
    /// applies to all combined callbacks.
    /// </summary>
    public void SubscribeThresholdMemoryEvent(Callback callback, uint thresholdValue = 1200u)
    {
        _thresholdReachCallback += callback;
        _thresholdValue = thresholdValue;
    }

    public void ClearThresholdMemoryEvents()
    {
        _thresholdReachCallback = null;
    }
}
