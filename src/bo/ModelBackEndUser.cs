/*
 * Serializable user, organisation and provisioning records, each deriving from ModelBackEndGeneric
 * of its own type; a user carries both its own provisioning and its organisation's.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class ModelBackEndUser : ModelBackEndGeneric<ModelBackEndUser>
{
    public string login;
    public string firstname;
    public string lastname;
    public ModelBackEndAttachments avatar;
    public string languageCode;
    public bool showWelcome;
    public string email;

    public ModelBackEndProvisioning provisioning;

    public ModelBackEndOrganisation organisation;

    public bool IsUnlimitedOrganisation()
    {
        // Reads the organisation's provisioning, not the user's, and upper-cases the type with the
        // invariant culture so any letter case of the value matches.
        return organisation.provisioning.provisioningType.ToUpperInvariant() == "STANDALONEUNLIMITED";
    }
}

[Serializable]
public class ModelBackEndOrganisation : ModelBackEndGeneric<ModelBackEndOrganisation>
{
    public string address1;
    public string address2;
    public string city;
    public string country;
    public string externalId;
    public string label;
    public string name;
    public string zipCode;

    public ModelBackEndProvisioning provisioning;
    public string provisioningProblem;

    public ModelBackEndAttachments image;
}

[Serializable]
public class ModelBackEndProvisioning : ModelBackEndGeneric<ModelBackEndProvisioning>
{
    public string provisioningType;
}
