// The project's settings and UI event hub: each event pairs a Subscribe… method (handler, subscribe = true to add or false to remove) with a method that raises it for the handlers subscribed.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public static class CommonCallbacks
{
    private static Callback _playerPrefAndUIReset;
    private static Callback _highlightColorChange;
    private static Callback<bool> _highlightForceChangeState;
    private static Callback _contextualHelpDisplayChange;
    private static Callback _clickedOnNothing;
    private static Callback<Camera> _farClipPlaneSettingHasBeenChanged;
    private static Callback _rotationActivated;
    private static Callback _activatePreviousActiveTool;
    private static Callback<Tweener, Callback> _actionInstantWhenModel3DNotUse;
    private static Func<float> _actionReturnAnnotationSize;
    private static Callback<bool> _objectsAreSelected;
    private static Callback _headerNotificationSend;
    private static Callback<GameObject> _activeTooltip;
    private static Callback<string> _openPublicationPageForCurrentPlayer;

    // Adds or removes handler; with clearPrevious the handlers already there go first (so removing null with it clears the event).
    private static T Subscribe<T>(T current, T handler, bool subscribe, bool clearPrevious = false) where T : Delegate
    {
        if (clearPrevious)
        {
            current = null;
        }
        if (handler == null)
        {
            return current;
        }
        return (T)(subscribe ? Delegate.Combine(Delegate.Remove(current, handler), handler) : Delegate.Remove(current, handler));
    }

    // Settings were reset to their defaults: the UI re-reads them.
    public static void SubscribePlayerPrefAndUIReset(Callback handler, bool subscribe = true)
    {
        _playerPrefAndUIReset = Subscribe(_playerPrefAndUIReset, handler, subscribe);
    }

    public static void PlayerPrefAndUIReset()
    {
        _playerPrefAndUIReset?.Invoke();
    }

    // The highlight colour setting changed.
    public static void SubscribeHighlightColorChange(Callback handler, bool subscribe = true)
    {
        _highlightColorChange = Subscribe(_highlightColorChange, handler, subscribe);
    }

    public static void HighlightColorHasBeenChanged()
    {
        _highlightColorChange?.Invoke();
    }

    // Highlights are forced on or off.
    public static void SubscribeHighlightForceChangeState(Callback<bool> handler, bool subscribe = true)
    {
        _highlightForceChangeState = Subscribe(_highlightForceChangeState, handler, subscribe);
    }

    public static void HighlightForceChangeState(bool active)
    {
        _highlightForceChangeState?.Invoke(active);
    }

    // The contextual help display setting changed.
    public static void SubscribeContextualHelpDisplayChange(Callback handler, bool subscribe = true)
    {
        _contextualHelpDisplayChange = Subscribe(_contextualHelpDisplayChange, handler, subscribe);
    }

    public static void ContextualHelpDisplayChanged()
    {
        _contextualHelpDisplayChange?.Invoke();
    }

    // A click in the 3D view hit no collider.
    public static void SubscribeClickedOnNothing(Callback handler, bool subscribe = true)
    {
        _clickedOnNothing = Subscribe(_clickedOnNothing, handler, subscribe);
    }

    public static void ClickedOnNothing()
    {
        _clickedOnNothing?.Invoke();
    }

    // The camera's far clip plane was recomputed.
    public static void SubscribeFarClipPlaneSettingHasBeenChanged(Callback<Camera> handler, bool subscribe = true)
    {
        _farClipPlaneSettingHasBeenChanged = Subscribe(_farClipPlaneSettingHasBeenChanged, handler, subscribe);
    }

    public static void FarClipPlaneSettingHasBeenChanged(Camera camera)
    {
        _farClipPlaneSettingHasBeenChanged?.Invoke(camera);
    }

    // The user started rotating the camera.
    public static void SubscribeRotationActivated(Callback handler, bool subscribe = true)
    {
        _rotationActivated = Subscribe(_rotationActivated, handler, subscribe);
    }

    public static void RotationActivated()
    {
        _rotationActivated?.Invoke();
    }

    // A one-shot camera tool finished: the tool active before it comes back.
    public static void SubscribeActivatePreviousActiveTool(Callback handler, bool subscribe = true)
    {
        _activatePreviousActiveTool = Subscribe(_activatePreviousActiveTool, handler, subscribe);
    }

    public static void ActivatePreviousActiveTool()
    {
        _activatePreviousActiveTool?.Invoke();
    }

    // The camera and model came to rest: handlers get the camera's running tween (or null) and a callback to call when they're done.
    public static void SubscribeActionInstantWhenModel3DNotUse(Callback<Tweener, Callback> handler, bool subscribe = true, bool clearPrevious = false)
    {
        _actionInstantWhenModel3DNotUse = Subscribe(_actionInstantWhenModel3DNotUse, handler, subscribe, clearPrevious);
    }

    public static void ActionInstantWhenModel3DNotUse(Tweener tweener, Callback done)
    {
        _actionInstantWhenModel3DNotUse?.Invoke(tweener, done);
    }

    // Annotation panels report how far they stick out of the model.
    public static void SubscribeActionReturnAnnotationSize(Func<float> handler, bool subscribe = true, bool clearPrevious = false)
    {
        _actionReturnAnnotationSize = Subscribe(_actionReturnAnnotationSize, handler, subscribe, clearPrevious);
    }

    // Every subscribed panel's size; clearAfter forgets the panels once read.
    public static List<float> ActionReturnAnnotationSizeList(bool clearAfter)
    {
        List<float> sizes = new List<float>();
        if (_actionReturnAnnotationSize != null)
        {
            foreach (Func<float> size in _actionReturnAnnotationSize.GetInvocationList())
            {
                sizes.Add(size());
            }
        }
        if (clearAfter)
        {
            _actionReturnAnnotationSize = null;
        }
        return sizes;
    }

    // The 3D selection became empty (false) or not (true).
    public static void SubscribeObjectsAreSelected(Callback<bool> handler, bool subscribe = true)
    {
        _objectsAreSelected = Subscribe(_objectsAreSelected, handler, subscribe);
    }

    public static void ObjectsAreSelected(bool selected)
    {
        _objectsAreSelected?.Invoke(selected);
    }

    // A notification was sent to the header.
    public static void SubscribeHeaderNotificationSend(Callback handler, bool subscribe = true)
    {
        _headerNotificationSend = Subscribe(_headerNotificationSend, handler, subscribe);
    }

    public static void HeaderNotificationSend()
    {
        _headerNotificationSend?.Invoke();
    }

    // A tooltip showed: the others hide (each handler gets the tooltip that showed).
    public static void SubscribeActiveTooltip(Callback<GameObject> handler, bool subscribe = true)
    {
        _activeTooltip = Subscribe(_activeTooltip, handler, subscribe);
    }

    public static void ActiveTooltip(GameObject tooltip)
    {
        _activeTooltip?.Invoke(tooltip);
    }

    // Opens the publication page of a player, once it's created and published.
    public static void SubscribeOpenPublicationPageForCurrentPlayerCallBack(Callback<string> handler, bool subscribe = true, bool clearPrevious = false)
    {
        _openPublicationPageForCurrentPlayer = Subscribe(_openPublicationPageForCurrentPlayer, handler, subscribe, clearPrevious);
    }

    public static void OpenPublicationPageForCurrentPlayer(string playerId)
    {
        _openPublicationPageForCurrentPlayer?.Invoke(playerId);
    }
}
