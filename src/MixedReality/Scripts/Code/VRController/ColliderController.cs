/*
 * Relays this object's trigger enter and exit events to the callbacks set by
 * SetCallbackOnEnterAndExit, passing the other collider's GameObject. Unset callbacks are skipped,
 * and OnDestroy clears both.
 */
using UnityEngine;

public class ColliderController : MonoBehaviour
{
	private Callback<GameObject> OnEnterCallback;
	private Callback<GameObject> OnExitCallback;

	private void OnDestroy()
	{
		OnEnterCallback = null;
		OnExitCallback = null;
	}

	public void SetCallbackOnEnterAndExit(Callback<GameObject> enter, Callback<GameObject> exit)
	{
		this.OnEnterCallback = enter;
		this.OnExitCallback = exit;
	}

	public void OnTriggerEnter(Collider other)
	{
		if (OnEnterCallback != null)
		{
			OnEnterCallback(other.gameObject);
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if (OnExitCallback != null)
		{
			OnExitCallback(other.gameObject);
		}
	}
}
