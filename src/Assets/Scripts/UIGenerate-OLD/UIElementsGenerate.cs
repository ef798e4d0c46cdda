/*
 * Plays a carousel page's Animator states named AppearLeft, AppearRight, DisappearLeft and
 * DisappearRight. The Animator is fetched once in Awake, so the object must carry one.
 * OnDisappearAnimationEnd hides the page by deactivating its GameObject.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarrouselElementViewGenerate : MonoBehaviour
{
    private Animator _animator;

    private void Awake() {
        _animator = gameObject.GetComponent<Animator>();
    }

    public void OnAppearLeft() {
        _animator.Play("AppearLeft");
    }

    public void OnAppearRight() {
        _animator.Play("AppearRight");
    }

    public void OnDisappearLeft() {
        _animator.Play("DisappearLeft");
    }

    public void OnDisappearRight() {
        _animator.Play("DisappearRight");
    }

    private void OnDisappearAnimationEnd() {
        gameObject.SetActive(false);
    }
}
