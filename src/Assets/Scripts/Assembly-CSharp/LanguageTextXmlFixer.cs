/*
 * Removes the "|AnnotFix" marker from a player, its sequences and their steps, and rewrites
 * annotation animations so their messages and linked media point to backend annotation ids and
 * attachment storage ids. Work starts at CheckPlayer or CheckSequence. Each sequence's XML scene
 * is fetched through GlobalModelManager, edited in ReceiveSequenceModelScene and saved.
 * EndUpdateSequence then moves on to the next queued sequence or finishes. EndFixer runs the
 * stored callback once and destroys the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LanguageTextXmlFixer : MonoBehaviour
{
    /// <summary>
    /// Callback held across the asynchronous load and save calls, invoked and cleared in EndFixer.
    /// </summary>
    private Callback _endCallback;
    /// <summary>
    /// Set only by CheckPlayer; it makes EndUpdateSequence work through the queue and save the
    /// player instead of finishing after one sequence.
    /// </summary>
    private bool _isPlayer;

    public void CheckPlayer(ModelBackEndPlayer playerToCheck, Callback callback)
    {
        // Unmarked players skip all work, and the callback runs at once.
        if (playerToCheck.name.Contains("|AnnotFix"))
        {
            _isPlayer = true;
            _endCallback = callback;
            GlobalModelManager.Instance.SetPlayerId(playerToCheck.id);
            foreach (var seq in playerToCheck.sequences)
            {
                if (seq.name.Contains("|AnnotFix"))
                    _sequencesToFix.Add(seq);
            }
            // With no marked sequences, EndUpdateSequence(null) still strips the marker from the
            // player name and saves the player.
            if (_sequencesToFix.Count > 0)
                FixSequence(_sequencesToFix[0]);
            else
                EndUpdateSequence(null);
        }
        else
        {
            if (callback != null)
                callback();
        }
    }

    /// <summary>
    /// Single-sequence mode: _isPlayer stays false, so finishing this one sequence ends the fixer.
    /// </summary>
    public void CheckSequence(ModelBackEndSequence sequenceToCheck, Callback callback)
    {
        if (sequenceToCheck.name.Contains("|AnnotFix"))
        {
            _endCallback = callback;
            FixSequence(sequenceToCheck);
        }
        else
        {
            if (callback != null)
                callback();
        }
    }

    private void EndFixer()
    {
        if (_endCallback != null)
        {
            _endCallback();
            _endCallback = null;
        }
        // Destroy is the play-mode call and DestroyImmediate the edit-mode one, so the component
        // removes itself in both.
        if (Application.isPlaying)
            Destroy(this);
        else
            DestroyImmediate(this);
    }

    private void FixSequence(ModelBackEndSequence sequence)
    {
        GlobalModelManager.Instance.SetSequenceId(sequence.id);
        // The scene text arrives asynchronously in ReceiveSequenceModelScene.
        GlobalModelManager.Instance.GetXMLStepsListForSequenceId(sequence.id.ToString(), ReceiveSequenceModelScene);
    }

    private void ReceiveSequenceModelScene(string scene)
    {
        var modelScene = ModelScene.ManualLoadFromText(scene);
        // If the scene fails to parse or has no POIs, nothing further is saved or called back.
        if (modelScene != null && modelScene.m_poisModel != null)
        {
            foreach (var poi in modelScene.m_poisModel)
            {
                var step = GlobalModelManager.Instance.CurrentSequence.GetBackEndStepWithId(poi.m_id);
                if (step != null)
                {
                    poi.UpdatePoiWithBackEndStep(step);

                    // Only POIs whose name carries the marker and that have animations get their
                    // annotation animations rewritten.
                    if (poi._name.Contains("|AnnotFix") && poi.m_scene3DModel != null && poi.m_scene3DModel.m_animations.Count > 0)
                    {
                        for (int index = 0; index < poi.m_scene3DModel.m_animations.Count; index++)
                        {
                            if (poi.m_scene3DModel.m_animations[index] is ModelScene3DAnnotationAnimation)
                                poi.m_scene3DModel.m_animations[index] = FixAnnotation(poi, step, (ModelScene3DAnnotationAnimation)poi.m_scene3DModel.m_animations[index]);
                        }
                    }
                }
            }

            // Edited POIs are pushed back into the backend steps before any names are cleaned.
            GlobalModelManager.Instance.CurrentSequence.UpdateAllBackEndStepsWithPois(modelScene);
            GlobalModelManager.Instance.CurrentSequence.name = GlobalModelManager.Instance.CurrentSequence.name.Replace("|AnnotFix", "");

            // Attachment and annotation names are trimmed only here, after FixAnnotation, because
            // its lookups need the "|" suffix that this loop removes.
            foreach (var step in GlobalModelManager.Instance.CurrentSequence.steps)
            {
                if (step.name.Contains("|AnnotFix"))
                {
                    step.name = step.name.Replace("|AnnotFix", "");

                    if (step.attachments != null && step.attachments.Count > 0)
                    {
                        for (int i = 0; i < step.attachments.Count; i++)
                        {
                            // Everything from the first '|' to the end is removed, so "abc|def|x"
                            // becomes "abc".
                            if (step.attachments[i].name.Contains("|"))
                                step.attachments[i].name = step.attachments[i].name.Remove(step.attachments[i].name.IndexOf("|"), step.attachments[i].name.Length - step.attachments[i].name.IndexOf("|"));
                        }
                    }

                    if (step.annotations != null && step.annotations.Count > 0)
                    {
                        for (int i = 0; i < step.annotations.Count; i++)
                        {
                            if (step.annotations[i].name.Contains("|"))
                                step.annotations[i].name = step.annotations[i].name.Remove(step.annotations[i].name.IndexOf("|"), step.annotations[i].name.Length - step.annotations[i].name.IndexOf("|"));
                        }
                    }
                }
            }

            // Saves the sequence; EndUpdateSequence receives control when the save completes.
            GlobalModelManager.Instance.UpdateCurrentSequence(EndUpdateSequence);
        }
    }

    private void EndUpdateSequence(ModelBackEndSequence sequence)
    {
        if (_isPlayer)
        {
            // The head of the queue is the sequence just saved, so it is dropped before the next
            // one is fixed.
            if (_sequencesToFix.Count > 0)
                _sequencesToFix.RemoveAt(0);
            if (_sequencesToFix.Count > 0)
                FixSequence(_sequencesToFix[0]);
            else
            {
                // Once the queue is empty, the player name is cleaned and the player saved, and
                // EndFixer runs after that save.
                GlobalModelManager.Instance.CurrentPlayer.name = GlobalModelManager.Instance.CurrentPlayer.name.Replace("|AnnotFix", "");
                GlobalModelManager.Instance.UpdateCurrentPlayer(EndFixer);
            }
        }
        else
            EndFixer();
    }

    /// <summary>
    /// Returns the same animation object, edited in place, with its message and linked media
    /// replaced where a matching backend item exists.
    /// </summary>
    private ModelScene3DAnnotationAnimation FixAnnotation(ModelScenePOI poi, ModelBackEndStep step, ModelScene3DAnnotationAnimation annotationAnim)
    {
        // The editor group is matched by annotation type, the current message and the delay, so
        // this lookup must happen before the message is rewritten below.
        ModelScene3DEditorAnimGroup editorAnimGroup = poi.m_scene3DModel.m_Editorobjects.m_editorAnimGroup.Find(gr => gr.GetAnimationType() == AnimationType.Annotation && gr.m_infos.m_message == annotationAnim.m_message && gr.m_delay == annotationAnim.m_delay);

        // An annotation is matched when its name contains "|" plus the animation message. For
        // example, message "Intro" matches an annotation named "Label|Intro", and the message
        // becomes that annotation's id.
        ModelBackEndAnnotation annot = step.annotations.Find(annotation => annotation.name.Contains("|" + annotationAnim.m_message));
        if (annot != null)
        {
            annotationAnim.m_message = annot.id.ToString();
            if (editorAnimGroup != null)
                editorAnimGroup.m_infos.m_message = annot.id.ToString();
        }

        if (annotationAnim.m_linkedMedias != null && annotationAnim.m_linkedMedias.Count > 0)
        {
            for (int i = 0; i < annotationAnim.m_linkedMedias.Count; i++)
            {
                // The attachment is matched the same way, by "|" plus the media value in its name.
                ModelBackEndAttachments attach = step.attachments.Find(attachments => attachments.name.Contains("|" + annotationAnim.m_linkedMedias[i]));
                if (attach != null)
                {

                    if (editorAnimGroup != null)
                    {
                        // Editor-group entries are found by comparing them with the old media
                        // value, so this loop must run before that value is overwritten.
                        for (int index = 0; index < editorAnimGroup.m_infos.m_linkedMedias.Count; index++)
                        {
                            if (editorAnimGroup.m_infos.m_linkedMedias[index] == annotationAnim.m_linkedMedias[i])
                            {
                                editorAnimGroup.m_infos.m_linkedMedias[index] = attach.storageId.ToString();
                            }
                        }
                    }

                    annotationAnim.m_linkedMedias[i] = attach.storageId.ToString();
                }
            }
        }

        return annotationAnim;
    }

    /// <summary>
    /// Queue of marked sequences for player mode; index 0 is the sequence currently being fixed.
    /// </summary>
    private List<ModelBackEndSequence> _sequencesToFix = new List<ModelBackEndSequence>();
}
