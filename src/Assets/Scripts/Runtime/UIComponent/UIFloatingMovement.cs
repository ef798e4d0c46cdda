/*
 * Floats the object's RectTransform through a list of relative offsets, as a DOTween sequence that
 * plays back and forth without end. Start waits one second before building it, and disabling or
 * destroying the object kills the current sequence.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIFloatingMovement : MonoBehaviour
{
    public float _delay;
    public List<Vector2> _AnimPositions;
    public float _duration;
    private Sequence _sequence;
    private IEnumerator Start()
    {
        if (_AnimPositions != null && _AnimPositions.Count > 0)
        {
            yield return new WaitForSeconds(1f);
            StartCoroutine(StartFloatingMovement());
        }
    }

    public IEnumerator StartFloatingMovement()
    {
        // A delay of -1 picks a random wait from 0 to 2 seconds in half-second steps, since the
        // integer Random.Range excludes 5.
        yield return new WaitForSeconds(_delay == -1 ? Random.Range(0,5) * 0.5f : _delay);
        _sequence = DOTween.Sequence();
        for (int i = 0; i < _AnimPositions.Count; i++)
        {
            _sequence.Append(gameObject.GetComponent<RectTransform>().DOLocalMoveX(_AnimPositions[i].x, _duration / _AnimPositions.Count).SetRelative()
                .SetEase(Ease.OutQuad));
            // Each Y move starts at the same time as its matching X step, so offset i moves on
            // both axes together; with 4 offsets and a duration of 2, step 2 starts at 1 second.
            _sequence.Insert(i * (_duration / _AnimPositions.Count),
                gameObject.GetComponent<RectTransform>().DOLocalMoveY(_AnimPositions[i].y, _duration / _AnimPositions.Count).SetRelative()
                    .SetEase(Ease.InOutQuad));
        }

        // -1 loops forever, and Yoyo reverses direction each cycle.
        _sequence.SetLoops(-1, LoopType.Yoyo);
    }

    public void StartAnim()
    {
        StartCoroutine(StartFloatingMovement());
    }
    public void OnDisable()
    {
        if (_sequence != null)
        {
            _sequence.Pause();
            _sequence.Kill();
        }
    }

    public void OnDestroy()
    {
        if (_sequence != null)
        {
            _sequence.Pause();
            _sequence.Kill();
        }
    }
}
