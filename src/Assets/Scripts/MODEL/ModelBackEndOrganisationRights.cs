/*
 * Organisation usage counts and permission flags; the flags default to true and playerMaxAllowed
 * to -1 when the object is built in code.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class ModelBackEndOrganisationRights : ModelBackEndGeneric<ModelBackEndOrganisationRights>
{
    public int playerNbCreated;

    public int viewerNbCreated;

    public int viewerSampleNbCreated;

    [NonSerialized]
    public int viewerNBCreatedCountingSample;

    public bool canUseEditorFatClient = true;

    public bool canCreateAnotherPlayer = true;

    public bool canDeleteAnotherPlayer = true;

    public int playerMaxAllowed = -1;
}
