/*
 * Wraps every call the app makes to its REST backend and download host as Unity coroutines started
 * on this component. Each public method builds a URL from a base URL constant and starts one of
 * the private request coroutines. Authenticated requests first wait on CheckToken, which logs in
 * through the "auth" endpoint whenever the static _token is empty, then attach "authorization" and
 * "login" headers, send, log failures and pass the status code to CheckErrorType before handing
 * the response to the caller's callback. Many calls that change a player also pass OnPlayerUpdated
 * as a callback that runs after the request, and a 401 answer clears the token so the next request
 * logs in again.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// The backend communicator.
/// It handle all requests betwin the app and the backend
/// </summary>
public class BackendCommunicator : MonoBehaviour
{
    /// <summary>
    /// Holds the full Authorization header value, "Bearer " plus the token text. It is static, so
    /// every BackendCommunicator instance shares one login. An empty string means no token, which
    /// makes CheckToken run LoginCoroutine before the next authenticated request.
    /// </summary>
    private static string _token = string.Empty;
    private static string _password = string.Empty;

    /// <summary>
    /// Read again on every access. Request coroutines read it only after CheckToken has yielded, so
    /// the header carries the login held by GlobalModelManager at send time, not at the time of the
    /// call.
    /// </summary>
    private string Login {
        get { return GlobalModelManager.Instance.Login; }
    }
    /// <summary>
    /// Used only to build the credentials body in LoginCoroutine and TestLogin; it is never sent as
    /// a header.
    /// </summary>
    private string Password {
        get { return GlobalModelManager.Instance.Password; }
    }

    #region auth
        
        /// <summary>
        /// Runs TestLogin, which throws away any current token before authenticating with the
        /// stored login and password. The callback gets true only when the auth request succeeds,
        /// and in that case the new token stays in place for later requests.
        /// </summary>
        public void CheckLoginWithLoginAndPassword(Callback<bool> loginResultCallback)
        {
            StartCoroutine(TestLogin(loginResultCallback));
        }

        /// <summary>
        /// CheckToken tests for exactly string.Empty, so after this call the next authenticated
        /// request first goes through LoginCoroutine with the stored credentials.
        /// </summary>
        public void ClearToken() {
            _token = string.Empty;
        }

        /// <summary>
        /// Sets the token.
        /// </summary>
        /// <param name="token">Token.</param>
        public void SetToken(string token)
        {
            // Callers pass the raw token and the prefix is added here, in the same form
            // LoginCoroutine stores: "abc" becomes "Bearer abc".
            _token = "Bearer " + token;
        }

        public void GetUserWithLogin(Callback<string> cbf)
        {
            // The login is placed into the path as it is, with no escaping; the profile response
            // text goes to cbf.
            var url = EditorConfigConst.M3PURL + "profile/" + Login;

            StartCoroutine(GetRequest(url, cbf));
        }
        #endregion

    #region organisations
    
        public void UpdateOrganisationLoadingImage(ModelBackEndAttachments imageLoading, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "organisation/loadingImage";

            // Sends the serialized attachment model as the PUT body. PutRequest calls cbf only
            // when the response text is not empty.
            StartCoroutine(PutRequest(url, imageLoading.Serialize(), cbf));
        }
        
        /// <summary>
        /// No callback is passed, so the outcome shows only in the log and in CheckErrorType.
        /// </summary>
        public void ResetOrganisationLoadingImage()
        {
            var url = EditorConfigConst.M3PURL + "organisation/resetLoadingImage";

            // For a body of exactly "{}", PostRequest keeps the upload handler that
            // UnityWebRequest.Post created rather than installing a raw UTF-8 one.
            StartCoroutine(PostRequest(url, "{}"));
        }

        public void GetOrganisationRights(Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/playerRights";

            StartCoroutine(GetRequest(url, cbf));
        }

    #endregion

    #region player

        public void GetAllPlayerIdsInDatabase(Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/ids";
            
            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetAllPlayersForCurrentUser(Callback<string> cbf)
        {
            // Uses the trailing-slash collection URL; the backend tells whose players to return
            // from the authorization and login headers, since the URL carries no user.
            var url = EditorConfigConst.M3PURL + "players/";
            
            StartCoroutine(GetRequest(url, cbf));
        }
            
        public void GetAllPlayersForUser(string userLogin, Callback<string> cbf)
        {
            // userLogin goes into the path unescaped, so it must already be valid as a URL path
            // segment.
            var url = EditorConfigConst.M3PURL + "players/user/" + userLogin;
            
            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetAllDeletedPlayers(Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/deleted";
            
            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetPlayerbyID(string playerId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerId;
            
            StartCoroutine(GetRequest(url, cbf));
        }

        public void CreatePlayer(ModelBackEndPlayer playerToPost, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/";

            // Unlike UpdatePlayer, no OnPlayerUpdated runs after the create.
            StartCoroutine(PostRequest(url, playerToPost.Serialize(), cbf));
           
        }

        public void UpdatePlayer(ModelBackEndPlayer playerToUpdate, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/";

            // PUTs to the same collection URL as CreatePlayer, so the player to update is
            // identified only by the serialized body. OnPlayerUpdated runs after the request
            // finishes, whether it succeeded or failed.
            StartCoroutine(PutRequest(url, playerToUpdate.Serialize(), cbf, OnPlayerUpdated));
        }

        public void GetInfoWithPublicationCode(string publicationCode, Callback<string> cbf)
        {
            // Delegates to GetPlayerInfoWithPublicationCode, so both names hit the same URL and
            // hand the same text to cbf.
            GetPlayerInfoWithPublicationCode(publicationCode, cbf);
        }

        public void GetPlayerInfoWithPublicationCode(string publicationCode, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "publications/pubCode/" + publicationCode;

            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetPlayerOnlyInfoWithPublicationCode(string publicationCode, Callback<string> cbf)
        {
            // Same publication code lookup as GetPlayerInfoWithPublicationCode, narrowed to the
            // "/player" sub-resource; the viewer variant below uses "/viewer".
            var url = EditorConfigConst.M3PURL + "publications/pubCode/" + publicationCode + "/player";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetViewerInfoWithPublicationCode(string publicationCode, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "publications/pubCode/" + publicationCode + "/viewer";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetPlayerInfoWithPlayerId(string playerId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/info";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void DuplicatePlayer(string playerId, Callback<string> cbf = null, string suffix = "")
        {
            // With suffix "v2" and id "42" the URL is "players/42/duplicate/tittlesuffix/v2"; with
            // the default empty suffix it ends at "players/42/duplicate/". The body is a freshly
            // constructed ModelBackEndPlayer, serialized.
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/duplicate/" +  (suffix != "" ? "tittlesuffix/" + suffix : "");
            
            StartCoroutine(PostRequest(url, new ModelBackEndPlayer().Serialize(), cbf));
        }

        public void DuplicatePlayerToUser(string playerId, string userId, Callback<string> cbf = null, string suffix = "") {
            // The URL carries the source player id and the target user id; the body is a
            // serialized empty ModelBackEndPlayer, as in DuplicatePlayer.
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/duplicate/user/" + userId;
            
            StartCoroutine(PostRequest(url, new ModelBackEndPlayer().Serialize(), cbf));
        }

        public void SetPlayerUpdated(string playerID)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/" + "Updated";

            // Fire and forget: there is neither a result callback nor an end callback.
            StartCoroutine(PostRequest(url, "{}"));
        }

        public void DeletePlayer(string playerID, Callback callback)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID;

            // The caller's callback runs after the DELETE finishes, whatever its outcome. The
            // message key is shown only when the server answers 500 (see CheckErrorType).
            StartCoroutine(DeleteRequest(url, new List<Callback>(){callback},"INTERNALM3PSYSAZA_DeletePlayerRequestFailed"));
        }

        public void GetAllPlayersSuperAdminForUserId(string userId, Callback<string> cbf = null)
        {
            var url = EditorConfigConst.M3PURL + "players/all/" + userId;

            StartCoroutine(GetRequest(url, cbf));
        }

        public void UpdateLanguagePlayer(string playerID, string language, Callback<string> cbf = null)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/playerlanguage";

            // The language is wrapped in double quotes so the body is a JSON string literal: "fr"
            // is sent as "fr" with its quotes. Characters inside the value are not escaped.
            StartCoroutine(PutRequest(url, "\"" + language + "\"", cbf));
        }

        public void CleanAllDeletedPlayersBeforeDateTime(string dateTime)
        {
            var url = EditorConfigConst.M3PURL + "players/stat/clean/player/" + dateTime;

            // The date text goes straight into the path, and the response is only written to the
            // log; no caller is notified.
            StartCoroutine(GetRequest(url, (res => { Debug.Log(res); })));
        }

        public void GetAllSamplePlayers(Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/sample";
            
            StartCoroutine(GetRequest(url, cbf));
        }

        #region manuel

        public void GetManuelbyID(string manuelId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId;

            StartCoroutine(GetRequest(url, cbf));
        }

        public void CreateManuel(ModelBackEndManuel ManuelToPost, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "manuels/";

            StartCoroutine(PostRequest(url, ManuelToPost.Serialize(), cbf));
        }

        public void DuplicateManuel(string manuelId, Callback<string> cbf, string suffix = "")
        {
            // The suffix is appended right after "/duplicate/", so an empty suffix leaves the URL
            // ending with a slash.
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/duplicate/" + suffix;
            
            StartCoroutine(PostRequest(url, new ModelBackEndManuel().Serialize(), cbf));
        }

        public void UpdateManuel(ModelBackEndManuel ManuelToUpdate, Callback<string> cbf)
        {
            // The manual id is taken from the model for the URL, and the whole model is also sent
            // as the body.
            var url = EditorConfigConst.M3PURL + "manuels/" + ManuelToUpdate.id + "/update";

            StartCoroutine(PutRequest(url, ManuelToUpdate.Serialize(), cbf));
        }

        public void UpdateLanguageManuel(string id, string language, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + id + "/update/language";

            // Same quoting as UpdateLanguagePlayer: the body is the language as a JSON string
            // literal.
            StartCoroutine(PutRequest(url, "\"" + language + "\"", cbf));
        }

        public void DeleteManuel(string manuelId, Callback callback)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId;

            // No error key is passed, so a 500 here is only logged; the callback still runs after
            // the request.
            StartCoroutine(DeleteRequest(url, new List<Callback>(){callback}));
        }

        public void CreateSequenceContainer(string manuelId, string sequenceId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/sequence/" + sequenceId;

            // Posts a serialized empty sequence container; the manual and sequence ids travel only
            // in the path.
            StartCoroutine(PostRequest(url, new ModelBackEndManuelSequenceContainer().Serialize(), cbf));
        }

        public void DeleteSequenceManuel(string manuelId, string sequenceId)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/sequence/" + sequenceId;

            // No callbacks at all: the caller cannot learn when or whether the removal happened.
            StartCoroutine(DeleteRequest(url));
        }

        public void GetXmlSequenceListForManuelId(string manuelId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/sequencelist";

            StartCoroutine(GetRequest(url, cbf));
        }

        #endregion

        public void GeManuelInfoWitManuelId(string manuelId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/info";
        
            StartCoroutine(GetRequest(url, cbf));
        }

        public void PublicateProjectForProjectId(string playerId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "publications/" + playerId;

            // The publication is created from the player id in the path alone; the "{}" body keeps
            // the handler built by UnityWebRequest.Post.
            StartCoroutine(PostRequest(url, "{}", cbf));
        }

        public void UpdatePublicationConfigPlayerForProjectId(string playerId, ModelBackEndPublicationConfig publicationConfig, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "publications/" + playerId + "/config";

            // Uses POST rather than PUT for this update, and marks the current player updated
            // afterwards.
            StartCoroutine(PostRequest(url, publicationConfig.Serialize(), cbf, OnPlayerUpdated));
        }

        public void GetPublicationForProjectId(string playerId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "publications/" + playerId;

            StartCoroutine(GetRequest(url, cbf));
        }

        public void ChangePublicationIdForProjectId(string playerId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "publications/" + playerId + "/changePubCode";

            // The body is built by string concatenation with the id left unquoted: id "42" gives {
            // "playerId": 42 }, so a non-numeric id yields a body that is not valid JSON.
            StartCoroutine(PutRequest(url, "{ \"playerId\": "+ playerId +" }", cbf));
        }

        public void RemovePublicationForPlayerId(string playerId)
        {
            var url = EditorConfigConst.M3PURL + "publications/" + playerId + "/delete";

            // Removal is addressed through a "/delete" sub-path rather than the publication URL
            // itself, and nothing is told when it ends.
            StartCoroutine(DeleteRequest(url));
        }

        public void SendPublicationMail(ModelBackEndMail publicationMail)
        {
            var url = EditorConfigConst.M3PURL + "publications/sendMail";

            // Fire and forget; the result only shows in the log and in CheckErrorType.
            StartCoroutine(PostRequest(url, publicationMail.Serialize()));
        }

        public void SendPublicationMailV2(ModelBackEndMailV2 publicationMail, string type)
        {
            // The type is added as a query parameter with no escaping, so it must already be
            // URL-safe.
            var url = EditorConfigConst.M3PURL + "publications/sendMailV2?type=" + type;

            StartCoroutine(PostRequest(url, publicationMail.Serialize()));
        }

        public void CreateSequence(string playerID, ModelBackEndSequence newSequence, Callback<string> cbf = null)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/sequences";

            // The new sequence is serialized into the body; cbf may be null because PostRequest
            // checks it before calling.
            StartCoroutine(PostRequest(url, newSequence.Serialize(), cbf, OnPlayerUpdated));
        }

        public void GetXMLSequenceListForPlayerId(string playerId, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/sequencelist";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void DuplicateSequence(string playerID, string sequenceID, Callback<string> cbf = null, string suffix = "")
        {
            // With suffix "copy" the URL ends in "/duplicate/copy"; with an empty suffix it ends
            // in "/duplicate" with no trailing slash, unlike DuplicatePlayer and DuplicateManuel.
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/sequences/" + sequenceID + "/duplicate" + (suffix != "" ? "/" + suffix : "");

            StartCoroutine(PostRequest(url, "{}", cbf, OnPlayerUpdated));
        }

        public void GetSequence(string playerID, string sequenceID, Callback<string> cbf = null)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/sequences/" + sequenceID;

            StartCoroutine(GetRequest(url, cbf));
        }

        public void UpdateSequence(string playerID, string sequenceID, ModelBackEndSequence sequence, Callback<string> cbf = null)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/sequences/" + sequenceID;

            // Replaces the sequence with the serialized model, then marks the current player
            // updated.
            StartCoroutine(PutRequest(url, sequence.Serialize(), cbf, OnPlayerUpdated));
        }

        public void DeleteSequence(string playerID, string sequenceID)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/sequences/" + sequenceID;

            // The only callback is OnPlayerUpdated, so the caller gets no completion signal; a 500
            // shows the given message key.
            StartCoroutine(DeleteRequest(url, new List<Callback>() {OnPlayerUpdated}, "INTERNALM3PSYSAZA_DeleteSequenceRequestFailed"));
        }

    #endregion

    #region steps

        public void GetXMLStepList(string playerId, string sequenceId, Callback<string> cbfunc)
        {
            // This step list is addressed through both player and sequence; GetStepListJson below
            // uses the sequence alone.
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/sequences/" + 
                      sequenceId + "/steplist";

            StartCoroutine(GetRequest(url, cbfunc));
        }

        public void GetStepListJson(string sequenceId, Callback<string> cbfunc)
        {
            var url = EditorConfigConst.M3PURL + "sequences/" + sequenceId + "/steps";

            StartCoroutine(GetRequest(url, cbfunc));
        }

        public void CreateStep(string sequenceID, int stepIndex, Callback<string, int> cbf)
        {
            var url = EditorConfigConst.M3PURL + "sequences/" + sequenceID + "/steps/";

            // stepIndex is not sent to the server; it is handed back unchanged with the response
            // so that a caller who starts several creates can tell which response belongs to which
            // slot.
            StartCoroutine(PostRequestWithIndexIntReturn(url, "{}", cbf, stepIndex, OnPlayerUpdated)); 
        }

        public void DeleteStep(string sequenceID, string stepID, Callback callback)
        {
            var url = EditorConfigConst.M3PURL + "sequences/" + sequenceID + "/steps/" + stepID;

            // The callbacks run in list order, so the current player is marked updated before the
            // caller's callback runs.
            StartCoroutine(DeleteRequest(url, new List<Callback>() {OnPlayerUpdated, callback}));
        }

        public void GetDefaultState(string playerID, Callback<string> callback)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/defaultstate";

            StartCoroutine(GetRequest(url, callback));
        }

        public void UpdatePlayerDefaultState(string playerID, string defaultState, Callback<string> callback = null)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/defaultstate";

            // defaultState is sent as the raw body text; if it is exactly "{}" the handler from
            // UnityWebRequest.Post is kept instead of raw bytes.
            StartCoroutine(PostRequest(url, defaultState, callback, OnPlayerUpdated));
        }

        public void UpdatePlayerAssociatedModels(string playerID, string associatedModels, Callback<string> callback = null)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerID + "/associatedModels";

            // Unlike the default-state update, this does not run OnPlayerUpdated afterwards.
            StartCoroutine(PostRequest(url, associatedModels, callback));
        }

        public void DuplicateStep(string sequenceId, string stepId, Callback<string> callback)
        {
            var url = EditorConfigConst.M3PURL + "sequences/" + sequenceId + "/steps/" + stepId + "/duplicate";
            
            // The duplicate is created on the server from the path ids alone, with an empty JSON
            // body.
            StartCoroutine(PostRequest(url, "{}", callback, OnPlayerUpdated));
        }

    #endregion

    #region pagination

        public void GetPaginationForCurrentUser(Callback<string> cbf, int page, int limit, string filter = "ALL", string sortBy = "lastUpdated", 
                                                string order = "ASC", string contains = null, bool? isPublish = null)
        {
            // limit, page and filter are always present: page 2, limit 20 and the defaults give
            // "players/page?limit=20&page=2&filter=ALL" before the steps below. No value is
            // escaped.
            var url = EditorConfigConst.M3PURL + "players/page?limit=" + limit + "&page=" + page + "&filter=" + filter;
            
            // Add sorting params
            if (!string.IsNullOrEmpty(sortBy) && !string.IsNullOrEmpty(order))
            {
                // With the defaults this appends "&sortBy=lastUpdated&order=ASC". Sorting is added
                // only when both values are non-empty.
                url += "&sortBy=" + sortBy + "&order=" + order;
            }
            
            // Add contains
            if (!string.IsNullOrEmpty(contains))
            {
                // If sorting was not added above, the default sort pair is added together with
                // contains, so a search always carries a sort order: sortBy null and contains
                // "abc" give "&sortBy=lastUpdated&order=ASC&contains=abc".
                if (!string.IsNullOrEmpty(sortBy) && !string.IsNullOrEmpty(order))
                {
                    url += "&contains=" + contains;
                }
                else
                {
                    url += "&sortBy=lastUpdated&order=ASC&contains=" + contains;
                }
            }

            // Add published filter
            if (isPublish != null)
            {
                // With contains and sorting
                if (!string.IsNullOrEmpty(sortBy) && !string.IsNullOrEmpty(order) && !string.IsNullOrEmpty(contains))
                {
                    // Concatenating a bool? gives "True" or "False" with a capital letter here and
                    // in the next branch.
                    url += "&published=" + isPublish;
                }
                // With sorting but no contains
                else if (!string.IsNullOrEmpty(sortBy) && !string.IsNullOrEmpty(order) && string.IsNullOrEmpty(contains))
                {
                    // Taken with the previous branch, the published flag is added whenever both
                    // sort values are set, with or without contains.
                    url += "&published=" + isPublish;
                }
                // Default case
                else if (string.IsNullOrEmpty(sortBy) && string.IsNullOrEmpty(order) && string.IsNullOrEmpty(contains))
                {
                    // Reached only when sortBy, order and contains are all empty, so no sort pair
                    // is in the URL yet; it is added here, and ToLower sends "true" or "false". In
                    // any other mix, such as an empty sortBy with a contains value, no published
                    // parameter is added.
                    url += "&sortBy=lastUpdated&order=ASC&published=" + isPublish.ToString().ToLower();
                }
            }

            StartCoroutine(GetRequest(url, cbf));
        }
        
        public void GetPaginationForManualsCurrentUser(Callback<string> cbf, int page, int limit)
        {
            // Plain paging with no filter, sort or search options; the coworker variants below
            // follow the same pattern.
            var url = EditorConfigConst.M3PURL + "players/manuals/page?limit=" + limit + "&page=" + page;

            StartCoroutine(GetRequest(url, cbf));
        }
        
        public void GetPaginationForPlayerCoworkers(Callback<string> cbf, int page, int limit)
        {
            var url = EditorConfigConst.M3PURL + "players/coworkers/page?limit=" + limit + "&page=" + page;

            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetPaginationForManualsCoworkers(Callback<string> cbf, int page, int limit) {
            var url = EditorConfigConst.M3PURL + "players/coworkers/manuals/page?limit=" + limit + "&page=" + page;

            StartCoroutine(GetRequest(url, cbf));
        }


    #endregion

        public void CreatePlayerSimple(ModelBackEndViewerSimple playerToPost, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/simple";
            
            // Posts the serialized simple viewer model to the "simple" endpoint; no end callback
            // runs.
            StartCoroutine(PostRequest(url, playerToPost.Serialize(), cbf));
        }

        #region annotations

        public void GetAnnotationsForAStep(string playerId, string stepId, Callback<string> cbf)
        {
            // Annotations are addressed by player and step; the response text goes to cbf.
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/step/" + stepId + "/annotations";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void CreateAnnotation(string playerId, string stepId, string annotationText, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/step/" + stepId + "/annotation";

            // annotationText is sent as the raw request body, so the caller must pass text already
            // in the form the server expects.
            StartCoroutine(PostRequest(url, annotationText, cbf, OnPlayerUpdated));
        }

        public void UpdateAnnotation(string  playerId, string stepId, string annotationId, ModelBackEndAnnotation AnnotationToUpdate, Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/step/" + 
                      stepId + "/annotation/" + annotationId;

            // The player, step and annotation ids go in the path and the serialized model is the
            // body; OnPlayerUpdated runs afterwards.
            StartCoroutine(PutRequest(url, AnnotationToUpdate.Serialize(), cbf, OnPlayerUpdated));
        }

        public void DeleteAnnotation(string stepId, string annotationId)
        {
            // Unlike create and update, this URL carries no player id: only the step and the
            // annotation.
            var url = EditorConfigConst.M3PURL + "players/step/" + stepId + "/annotation/" + annotationId;

            StartCoroutine(DeleteRequest(url, new List<Callback>() {OnPlayerUpdated}));
        }

        #endregion

        #region medias 
            public void CreateMedia(string pathMedia, Callback<string> callback)
            {
                // Uploads a file read from a local disk path; see PostRequestWithFile for how the
                // multipart body is built.
                var url = EditorConfigConst.M3PURL + "media/" + "upload";
                
                StartCoroutine(PostRequestWithFile(url, pathMedia, callback));
            }

            public void CreateMedia(string fileName, byte[] file, Callback<string> callback)
            {
                var url = EditorConfigConst.M3PURL + "media/" + "upload";
                
                // Uploads bytes held in memory under the given file name; PostRequestWithFileByte
                // always labels the part "image/png".
                StartCoroutine(PostRequestWithFileByte(url,fileName, file, callback));
            }
            
            public void GetMediaById(string mediaId, Callback<string> callback)
            {
                var url = EditorConfigConst.M3PURL + "media/" + mediaId;
                
                StartCoroutine(GetRequest(url, callback));
            }

            public void GetMediaDatalById(string mediaId, Callback<byte[]> callback)
            {
                // Same "/view" URL as GetMediaTexture2DById; this one returns the raw bytes, or
                // null on failure.
                var url = EditorConfigConst.M3PURL + "media/" + mediaId + "/view";
                
                StartCoroutine(GetRequestBytes(url, callback));
            }

            public void GetMediaTexture2DById(string mediaId, Callback<Texture2D> callback)
            {
                var url = EditorConfigConst.M3PURL + "media/" + mediaId + "/view";
                
                // Fetches the same bytes as GetMediaDatalById and decodes them into a new
                // Texture2D, always sending the credentials.
                StartCoroutine(GetRequestTexture2DFromBytes(url, callback));
            }
            /// <summary>
            /// The GameObject is passed back with the texture so the caller knows which object the
            /// image belongs to when several loads are running.
            /// </summary>
            public void GetTexture2DByURL(string url, GameObject go, Callback<GameObject, Texture2D> callback) {
                StartCoroutine(GetRequestTexture2DFromImage(url, go, callback));
            }

            public void GetTexture2DByURL(string url, Callback<Texture2D> callback) {
                // Takes a full URL; credentials are added only if it points at the backend host
                // (see IsBackendUri).
                StartCoroutine(GetRequestTexture2DFromImage(url, callback));
            }

            public void DeleteMedia(string mediaStorageId)
            {
                var url = EditorConfigConst.M3PURL + "media/" + mediaStorageId;

                // After the delete the current player is marked updated; the caller gets no
                // callback.
                StartCoroutine(DeleteRequest(url, new List<Callback>() {OnPlayerUpdated}));
            }
            #endregion


        #region langfiles

        public void GetTextFileForPlayer(string playerId, Callback<string> cbf)
        {
            // Only an exact empty string falls back to the current project id; a null id is not
            // replaced, and string concatenation then leaves an empty path segment.
            if (playerId == string.Empty)
                playerId = GlobalModelManager.Instance.ProjectId;
            
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/transfile";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetLangFileForPlayer(string playerId, Callback<string> cbf)
        {
            if (playerId == string.Empty)
                playerId = GlobalModelManager.Instance.ProjectId;

            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/langfile";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void UpdateLangFileLanguageTextForPlayer(string playerId, byte[] langFile, Callback<string> cbf)
        {
            if (playerId == string.Empty)
                playerId = GlobalModelManager.Instance.ProjectId;
            
            var url = EditorConfigConst.M3PURL + "players/" + playerId + "/transfile";

            // The bytes are uploaded as a multipart part named "file" with the file name "csv",
            // then the current player is marked updated.
            StartCoroutine(PostRequestWithFileByte(url, "csv", langFile, cbf, OnPlayerUpdated));
        }

        public void GetLangFileForManuel(string manuelId, Callback<string> cbf)
        {
            // Same empty-id fallback as the player getters.
            if (manuelId == string.Empty)
                manuelId = GlobalModelManager.Instance.ProjectId;

            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/langfile";

            StartCoroutine(GetRequest(url, cbf));
        }

        public void GetTextFileForManuel(string manuelId, Callback<string> cbf)
        {
            if (manuelId == string.Empty)
               manuelId = GlobalModelManager.Instance.ProjectId;
            
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/transfile";

            StartCoroutine(GetRequest(url, cbf));
        }
        
        public void UpdateLangFileLanguageTextForManuel(string manuelId, byte[] langFile, Callback<string> cbf)
        {
            // Unlike the player variant, this has no fallback for an empty id and does not run
            // OnPlayerUpdated.
            var url = EditorConfigConst.M3PURL + "manuels/" + manuelId + "/transfile";

            StartCoroutine(PostRequestWithFileByte(url, "csv", langFile, cbf));
        }

        #endregion

        #region dl and updates

            public void GetVersionNumber(Callback<string> cbf)
            {
                // Uses the download base URL, and the file name is the version name from
                // VersionControl for the current platform and mode plus ".json".
                var url = EditorConfigConst.M3PURLDL + "VersionControl/" +
                          VersionControl.GetAppVersionNameForCurrentPlatformAndMode() + ".json";

                // These files are fetched without a token, so no login happens before them and
                // they work while logged out.
                StartCoroutine(GetRequestWithoutAuthentification(url, cbf));
            }

            public void GetNews(Callback<string> cbf)
            {
                var url = EditorConfigConst.M3PURLDL + "News/News.json";

                StartCoroutine(GetRequestWithoutAuthentification(url, cbf));
            }

            public void GetProducts(Callback<string> cbf)
            {
                var url = EditorConfigConst.M3PURLDL + "Products/Products.json";

                StartCoroutine(GetRequestWithoutAuthentification(url, cbf));
            }

            public void GetServiceStatus(Callback<string> cbf)
            {
                var url = EditorConfigConst.M3PURLDL + "ServiceStatus/ServiceStatus.json";

                StartCoroutine(GetRequestWithoutAuthentification(url, cbf));
            }

            public void GetCurrentWebglVersionText(bool isProd, Callback<string> cbf)
            {
                // Chooses the production or development download base from the flag instead of the
                // default download URL.
                var url = isProd ? EditorConfigConst.M3PURLDL_PROD : EditorConfigConst.M3PURLDL_DEV;

                url +=  "UnityWebGL/Build/VersionNumber.txt";

                StartCoroutine(GetRequestWithoutAuthentification(url, cbf));
            }
        #endregion

        public void SetPlayerAsSample(string playerId)
        {
            // Clearing the token first forces PutRequest's CheckToken to log in again with the
            // stored credentials before the flag is sent.
            ClearToken();
            var url = EditorConfigConst.M3PURL + "players/createRefSample/" + playerId;
            
            // The raw body "true" sets the sample flag; UnsetPlayerAsSample sends "false" to the
            // same URL.
            StartCoroutine(PutRequest(url, "true"));
        }
        
        public void UnsetPlayerAsSample(string playerId)
        {
            ClearToken();
            var url = EditorConfigConst.M3PURL + "players/createRefSample/" + playerId;

            StartCoroutine(PutRequest(url, "false"));
        }

        public void AssociateToolExistingGeneratePlayerToViewer(Callback<string> cbf)
        {
            var url = EditorConfigConst.M3PURL + "players/" + "associateToolExistingGeneratePlayerToViewer";

            // Posts an empty JSON body to the named endpoint and passes the response text to cbf.
            StartCoroutine(PostRequest(url, "{}", cbf));
        }
        
        public void GetUpdatePlayersStatusOnDatakit( Callback<string> cbfunc)
        {
            var url = EditorConfigConst.M3PURL + "edrawing/UpdatePlayersDatakitStatus";

            // A GET whose response text goes to cbfunc.
            StartCoroutine(GetRequest(url, cbfunc));
        }

    #region Request

    public void GetTexture(string loc, Callback<Texture2D> cb)
    {
        string url = string.Empty;

        if (!loc.Contains("://"))
            url = "http://";

        if (loc != "")
            url += loc;

        // Credentials are attached only when the URL points at the backend host (see
        // IsBackendUri).
        StartCoroutine(GetRequestTexture(url, cb));
    }

    public void GetTextureAndReturnWithName(string imageUrl, string name, Callback<Texture2D, string> cb)
    {
        string url = string.Empty;

        if (!imageUrl.Contains("://"))
            url = "http://";

        if (imageUrl != "")
            url += imageUrl;

        // Same URL rule as GetTexture; the name is handed back with the texture, and a failed
        // request hands back null with the name.
        StartCoroutine(GetRequestTextureAndReturnWithString(url, name, cb));
    }

    public void GetBytes(string url, Callback<byte[]> cb)
    {
        string uri = string.Empty;
        
        // Same scheme rule as GetTexture; cb receives null when the request fails.
        if (!url.Contains("://"))
            uri = "http://";

        if (url != "")
            uri += url;

        StartCoroutine(GetRequestBytes(uri, cb));
    }

    public void GetBytesAndReturnWithName(string url, string name, Callback<byte[],string> cb)
    {
        string uri = string.Empty;

        if (!url.Contains("://"))
            uri = "http://";

        if (url != "")
            uri += url;
        // The name is passed through unchanged so callers can match bytes to the request that
        // asked for them; failure gives null bytes.
        StartCoroutine(GetRequestBytesAndReturnWithString(uri, name, cb));
    }

    /// <summary>
    /// Decides whether the request coroutines may attach the token. It is true only when both the
    /// target and the backend base URL parse as absolute URIs and their scheme, host and port
    /// match, ignoring case. The path is ignored, so any path on the backend host counts, while
    /// "https" against an "http" base, or another port, gives false.
    /// </summary>
    private static bool IsBackendUri(string uri)
    {
        Uri target;
        Uri backend;
        return Uri.TryCreate(uri, UriKind.Absolute, out target)
            && Uri.TryCreate(EditorConfigConst.M3PURL, UriKind.Absolute, out backend)
            && Uri.Compare(target, backend, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) == 0;
    }

    #endregion

    #region Request Coroutine

        //POST
        IEnumerator PostRequest(string uri, string postData, Callback<string> cbf = null, Callback cbAtEnd = null)
        {
            // Waits for CheckToken, so a login attempt has finished before the token and login
            // headers are read. If that login failed, the request is still sent.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Post(uri, postData))
            {

                www.SetRequestHeader("authorization", _token);
                www.SetRequestHeader("login", Login);
                www.SetRequestHeader("Accept", "application/json, text/plain, */*");
                www.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");

                // For any body other than "{}", the handler created by UnityWebRequest.Post is
                // replaced with the raw UTF-8 bytes so the server gets the JSON text exactly as
                // passed.
                if(postData != "{}")
                    www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData));

                yield return www.SendWebRequest();

                // On a connection or protocol error the request is logged and the code handed to
                // CheckErrorType, but execution goes on, so cbf may still get the error body.
                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error with the post request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                }
                // cbf is called only for non-empty response text, so a successful empty response
                // never reaches the caller.
                if (cbf != null && www.downloadHandler.text != null && www.downloadHandler.text != string.Empty)
                { 
                    // HtmlDecode turns entities such as "&amp;" back into "&" before the text is
                    // passed on.
                    cbf(WebUtility.HtmlDecode(www.downloadHandler.text));
                }
                www.Dispose();
            }
            // Runs after the request is disposed and whatever the outcome, so OnPlayerUpdated also
            // runs after failed updates.
            if(cbAtEnd != null)
                cbAtEnd();
        }

        IEnumerator PutRequest(string uri, string postData, Callback<string> cbf = null, Callback cbAtEnd = null)
        {
            // Same flow as PostRequest, with the PUT verb: login wait, headers, raw body for
            // anything but "{}", error handling, then the callbacks.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Put(uri, postData))
            {

                www.SetRequestHeader("authorization", _token);
                www.SetRequestHeader("login", Login);
                www.SetRequestHeader("Accept", "application/json, text/plain, */*");
                www.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");

                if (postData != "{}")
                    www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData));

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error with the put request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                }
                // As in PostRequest, an empty response body skips cbf, while cbAtEnd still runs.
                if (cbf != null && www.downloadHandler.text != null && www.downloadHandler.text != string.Empty)
                {
                    cbf(WebUtility.HtmlDecode(www.downloadHandler.text));
                }
                www.Dispose();
            }
            if (cbAtEnd != null)
                cbAtEnd();
        }

        //GET STRING

        IEnumerator GetRequest(string uri, Callback<string> cbf = null, int tryNb = 0)
        {
            // Authenticated GET whose response text always reaches cbf when one is given, even
            // when it is empty or an error body.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Get(uri))
            {
                www.SetRequestHeader("authorization", _token);
                www.SetRequestHeader("login", Login);

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError || 
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get request " + uri + " " + www.error + " " + www.responseCode);
                    // Response code 0 means no HTTP response arrived. A new coroutine retries at
                    // once, with tryNb 0, 1 and 2 each allowed to retry, so at most four attempts
                    // are made in total.
                    if (www.responseCode == 0 && tryNb < 3)
                    {
                        Debug.Log("Request failed, try again");
                        StartCoroutine(GetRequest(uri, cbf, tryNb + 1));
                        // Leaving here means only the last attempt calls cbf, so the caller is
                        // answered exactly once.
                        yield break;
                    }
                    CheckErrorType(www.responseCode, uri);
                }
                // Unlike PostRequest, there is no empty-text check, so cbf also gets an empty
                // string or an error page.
                if (cbf != null)
                    cbf(WebUtility.HtmlDecode(www.downloadHandler.text));
                www.Dispose();
            }
        }

        IEnumerator GetRequestWithoutAuthentification(string uri, Callback<string> cbf = null)
        {
            // No CheckToken and no auth headers: used for public files on the download host.
            using (UnityWebRequest www = UnityWebRequest.Get(uri))
            {
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                }
                // cbf is called without a null check, so every caller must pass a callback; it
                // also receives the body of a failed request.
                cbf(WebUtility.HtmlDecode(www.downloadHandler.text));
                www.Dispose();
            } 
        }

        IEnumerator DeleteRequest(string uri, List<Callback> cbAtEnd = null, string errorMessage = "")
        {
            // Authenticated DELETE with no body and no result text; only end callbacks report
            // completion.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Delete(uri))
            {
                www.SetRequestHeader("authorization", _token);
                www.SetRequestHeader("login", Login);
                www.SetRequestHeader("Accept", "application/json, text/plain, */*");
                www.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error delete request " + uri + " " + www.error);
                    // The message key is passed on so CheckErrorType can show it for a 500.
                    CheckErrorType(www.responseCode, uri, errorMessage);

                }
                www.Dispose();
            }
                
            // The callbacks run in list order after disposal, whether the request succeeded or
            // not; null entries, such as an omitted caller callback, are skipped.
            if (cbAtEnd != null)
            {
                foreach (var c in cbAtEnd)
                {
                    if(c != null)
                        c();
                }
            }
            
        }
        
        // POST STRING RETURN INT

        IEnumerator PostRequestWithIndexIntReturn(string uri, string postData, Callback<string, int> cbf, int indexToReturn, Callback cbAtEnd = null)
        {
            // Like PostRequest, but the raw body is always installed, even for "{}". cbf is
            // required and gets the response text together with indexToReturn unchanged.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Post(uri, postData))
            {

                www.SetRequestHeader("authorization", _token);
                www.SetRequestHeader("login", Login);
                www.SetRequestHeader("Accept", "application/json, text/plain, */*");
                www.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");

                www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData));

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error post request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                }
                // Runs on success and failure alike, so the caller must read the text to tell
                // whether the step was created.
                cbf(WebUtility.HtmlDecode(www.downloadHandler.text), indexToReturn);
                www.Dispose();
            }
                if (cbAtEnd != null)
                    cbAtEnd();
        }

        //GET TEXTURE2D

        IEnumerator GetRequestTexture(string uri, Callback<Texture2D> cbf = null)
        {
            // Loads an image through Unity's texture download handler, which decodes it as it
            // arrives.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(uri))
            {
                // The token and login go only to the backend host, so they are never sent to other
                // sites whose URLs pass through here.
                if (IsBackendUri(uri))
                {
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                }

                yield return www.SendWebRequest();
                
                if (www.result == UnityWebRequest.Result.ConnectionError || 
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                }
                // cbf is required and is called on both the success and the failure path with
                // whatever texture the handler holds.
                cbf(((DownloadHandlerTexture)www.downloadHandler).texture);
                www.Dispose();
            }
        }

        public IEnumerator GetRequestTextureAndReturnWithString(string uri, string name, Callback<Texture2D, string> cbf = null)
        {
            // Unlike GetRequestTexture, a failure hands null to the callback, with the name,
            // instead of the handler's texture.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(uri))
            {
                if (IsBackendUri(uri))
                {
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                }

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                    // The name comes back even on failure, so the caller can still match the slot
                    // and see that it got no image.
                    cbf(null, name);
                }
                else
                {
                    cbf(((DownloadHandlerTexture)www.downloadHandler).texture, name);
                }
                www.Dispose();
            }
        }


        //GET BYTES

        IEnumerator GetRequestBytes(string uri, Callback<byte[]> cbf = null)
        {
            // Downloads raw bytes; failure gives null, success gives the handler's byte array. cbf
            // is required.
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Get(uri))
            {
                // The same host check as the texture loaders keeps credentials off requests to
                // other sites.
                if (IsBackendUri(uri))
                {
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                }

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                    cbf(null);
                }
                else
                {
                    cbf(www.downloadHandler.data);
                }
                www.Dispose();
            }
        }
 
        /// <summary>
        /// Always sends the credentials, with no host check, because its callers pass backend media
        /// URLs.
        /// </summary>
        IEnumerator GetRequestTexture2DFromBytes(string uri, Callback<Texture2D> cbf = null)
        {
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Get(uri))
            {
                www.SetRequestHeader("authorization", _token);
                www.SetRequestHeader("login", Login);
                
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                    cbf(null);
                }
                else
                {
                    // The 2x2 size is only an initial value; LoadImage replaces it with the
                    // decoded image's own size.
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(www.downloadHandler.data);
                    cbf(tex);
                }
                www.Dispose();
            }
        }
        /// <summary>
        /// Same fetch and decode as GetRequestTexture2DFromBytes, but credentials depend on the
        /// host check and the GameObject is handed back with the result.
        /// </summary>
        IEnumerator GetRequestTexture2DFromImage(string uri, GameObject go, Callback<GameObject, Texture2D> cbf = null) {
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Get(uri)) {
                if (IsBackendUri(uri)) {
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                }

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError) {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                    cbf(go, null);
                }
                else {
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(www.downloadHandler.data);
                    cbf(go, tex);
                }
                www.Dispose();
            }
        }
        /// <summary>
        /// Same as the GameObject overload above, without the object to pass back.
        /// </summary>
        IEnumerator GetRequestTexture2DFromImage(string uri, Callback<Texture2D> cbf = null) {
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Get(uri)) {
                if (IsBackendUri(uri)) {
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                }

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError) {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                    cbf(null);
                }
                else {
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(www.downloadHandler.data);
                    cbf(tex);
                }
                www.Dispose();
            }
        }
        /// <summary>
        /// Byte download that returns the given name with the data, or with null on failure, so
        /// callers can match results to requests.
        /// </summary>
        public IEnumerator GetRequestBytesAndReturnWithString(string uri, string name, Callback<byte[], string> cbf = null)
        {
            yield return CheckToken();

            using (UnityWebRequest www = UnityWebRequest.Get(uri))
            {
                if (IsBackendUri(uri))
                {
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                }

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogWarning("Error get texture request " + uri + " " + www.error);
                    CheckErrorType(www.responseCode, uri);
                    cbf(null, name);
                }
                else
                {
                    cbf(www.downloadHandler.data, name);
                }
                www.Dispose();
            }
        }

        //POST FILE

        IEnumerator PostRequestWithFile(string uri, string pathFile, Callback<string> cbf = null, 
                                        Callback cbAtEnd = null)
        {
            // The file is read in full from disk after the login wait; a missing path throws here,
            // which ends the coroutine without calling either callback.
            yield return CheckToken();
                var formData = new List<IMultipartFormSection>
                {
                    new MultipartFormFileSection("file", File.ReadAllBytes(pathFile), 
                        Path.GetFileName(pathFile) , Utils.GetTypeFileFromPath(pathFile)),
                };

                // The request is built by hand rather than with UnityWebRequest.Post so the
                // multipart body and boundary can be set explicitly.
                UnityWebRequest www = new UnityWebRequest(uri);
                // The finally block disposes the request once the send completes or an exception
                // is thrown after the request was created.
                try
                {
                    // One generated boundary is used in three places: the serialized sections, the
                    // closing terminator and the Content-Type header. The server needs all three
                    // to agree to split the parts.
                    byte[] boundary = UnityWebRequest.GenerateBoundary();
                    byte[] formSections = UnityWebRequest.SerializeFormSections(formData, boundary);
                    // Closes the multipart body: with boundary XYZ the body ends with
                    // "\r\n--XYZ--", and the header below reads "multipart/form-data;
                    // boundary=XYZ".
                    byte[] terminate = Encoding.UTF8.GetBytes(String.Concat("\r\n--", Encoding.UTF8.GetString(boundary), "--"));
                    // The body is the serialized sections followed by the terminator, copied into
                    // one array sized to hold both.
                    byte[] body = new byte[formSections.Length + terminate.Length];
                    Buffer.BlockCopy(formSections, 0, body, 0, formSections.Length);
                    Buffer.BlockCopy(terminate, 0, body, formSections.Length, terminate.Length);
                    string contentType = String.Concat("multipart/form-data; boundary=", Encoding.UTF8.GetString(boundary));
                    www.uploadHandler = new UploadHandlerRaw(body);
                    www.uploadHandler.contentType = contentType;
                    www.SetRequestHeader("authorization", _token);
                    www.SetRequestHeader("login", Login);
                    www.SetRequestHeader("Accept", " application/json, text/plain, */*");
                    // A bare UnityWebRequest has no download handler, so one is added to read the
                    // response text.
                    www.downloadHandler = new DownloadHandlerBuffer();
                    // The constructor does not set the verb, so POST is set here.
                    www.method = "POST";
                    www.SetRequestHeader("Content-Type", contentType);

                    yield return www.SendWebRequest();

                    if (www.result == UnityWebRequest.Result.ConnectionError ||
                        www.result == UnityWebRequest.Result.ProtocolError)
                    {
                        Debug.LogWarning("Error with the post request " + uri + " " + www.error);

                        CheckErrorType(www.responseCode, uri);

                    }
                    // As in PostRequest, cbf is skipped for an empty response, and cbAtEnd runs
                    // afterwards in either case.
                    if (cbf != null && www.downloadHandler.text != null && www.downloadHandler.text != string.Empty)
                    { 
                        cbf(WebUtility.HtmlDecode(www.downloadHandler.text));
                    }
                
                }
                finally
                {
                    www.Dispose();
                }        
            
                if(cbAtEnd != null)
                    cbAtEnd();
        }

        IEnumerator PostRequestWithFileByte(string uri, string FileName, byte[] File, Callback<string> cbf = null, 
                                            Callback cbAtEnd = null) 
        {
            // Same multipart construction as PostRequestWithFile, but from bytes in memory and
            // without a try/finally around the request.
            yield return CheckToken();
            var formData = new List<IMultipartFormSection>
            {
                new MultipartFormFileSection("file", File, FileName , "image/png"),
            };

            UnityWebRequest www = new UnityWebRequest(uri);
            byte[] boundary = UnityWebRequest.GenerateBoundary();
            byte[] formSections = UnityWebRequest.SerializeFormSections(formData, boundary);

            byte[] terminate = Encoding.UTF8.GetBytes(String.Concat("\r\n--", Encoding.UTF8.GetString(boundary), "--"));
            byte[] body = new byte[formSections.Length + terminate.Length];
            Buffer.BlockCopy(formSections, 0, body, 0, formSections.Length);
            Buffer.BlockCopy(terminate, 0, body, formSections.Length, terminate.Length);
            String contentType = String.Concat("multipart/form-data; boundary=", Encoding.UTF8.GetString(boundary));
            www.uploadHandler = new UploadHandlerRaw(body);
            www.uploadHandler.contentType = contentType;
            www.SetRequestHeader("authorization", _token);
            www.SetRequestHeader("login", Login);
            www.SetRequestHeader("Accept", " application/json, text/plain, */*");
            www.downloadHandler = new DownloadHandlerBuffer();
            www.method = "POST";
            www.SetRequestHeader("Content-Type", contentType);

            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError ||
                www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogWarning("Error with the post request " + uri + " " + www.error);

                CheckErrorType(www.responseCode, uri);

            }
            // Empty response text skips cbf; cbAtEnd runs after disposal regardless of the
            // outcome.
            if (cbf != null && www.downloadHandler.text != null && www.downloadHandler.text != string.Empty)
            { 
                cbf(WebUtility.HtmlDecode(www.downloadHandler.text));
            }
            www.Dispose();
            if (cbAtEnd != null)
                cbAtEnd();
            
        }

        #endregion

    #region login

        /// <summary>
        /// Waits on a nested login only while the token is empty; otherwise it ends at once.
        /// Requests started before the first login finishes each see an empty token and each start
        /// their own login.
        /// </summary>
        IEnumerator CheckToken()
        {
            if (_token == string.Empty)
            {
                yield return StartCoroutine(LoginCoroutine());
            }
        }

        /// <summary>
        /// Posts the serialized login and password to the "auth" endpoint. On success the whole
        /// response text becomes the token, prefixed with "Bearer ". On failure the error is logged
        /// and the token stays empty, so the waiting request is sent without a token.
        /// </summary>
        public IEnumerator LoginCoroutine()
        {
            if (_token == string.Empty)
            {
                BackendAuthModel bam = new BackendAuthModel(Login, Password);
                UnityWebRequest request = new UnityWebRequest(EditorConfigConst.M3PURL + "auth", "POST");
                byte[] data = Encoding.UTF8.GetBytes(bam.Serialize());
                request.uploadHandler = new UploadHandlerRaw(data);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Accept", "application/json, text/plain, */*");
                request.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("Login to " + EditorConfigConst.M3PURL + " with login " + bam.email + " fail " +
                                   request.downloadHandler.text);
                }
                else
                {
                    Debug.Log("Login with " + bam.email + " successfull");
                    _token = "Bearer " + request.downloadHandler.text;
                }
            }
            else
            {
                // Reached when a token already exists; it waits one frame and returns without
                // contacting the server.
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Always clears the current token first, so a failed check leaves the user logged out. The
        /// callback is required and gets false on a connection or protocol error, true otherwise.
        /// </summary>
        public IEnumerator TestLogin(Callback<bool> callback)
        {
            _token = "";
            BackendAuthModel bam = new BackendAuthModel(Login, Password);
            UnityWebRequest request = new UnityWebRequest(EditorConfigConst.M3PURL + "auth", "POST");
            byte[] data = Encoding.UTF8.GetBytes(bam.Serialize());
            request.uploadHandler = new UploadHandlerRaw(data);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Accept", "application/json, text/plain, */*");
            request.SetRequestHeader("Content-Type", "application/json;charset=UTF-8");
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.ConnectionError ||
                request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Login to " + EditorConfigConst.M3PURL + " with login " + bam.email + " fail " +
                               request.downloadHandler.text);
                
                callback(false);
                
            }
            else
            {
                Debug.Log("Login with " + bam.email + " successfull");
                _token = "Bearer " + request.downloadHandler.text;
                callback(true);
            }
        }

        #endregion

        #region allback

        /// <summary>
        /// Used as an end callback for requests that change a player; it does nothing when no
        /// current player is set.
        /// </summary>
        void OnPlayerUpdated()
        {
            if (GlobalModelManager.Instance.CurrentPlayer != null)
                GlobalModelManager.Instance.SetCurrentPlayerUpdated();
        }

        #endregion

        void CheckErrorType(long errorCode, string uri, string messageError = "")
        {
            // A 401 clears the token so the next request logs in again, then reacts by mode. The
            // checks are an if/else chain, so the first matching mode wins and any other mode gets
            // no further reaction.
            if (errorCode == 401)
            {
                Debug.LogWarning("401 detected, deconnect user");
                _token = "";
                if (AbstractControler.IsGlobalMode)
                {
                    ControlerGlobal.Instance.OnDeconnectHeader();
                }
                else if (AbstractControler.IsEditorMode)
                {
                    AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_ErrorMessage");
                }
                else if (AbstractControler.IsPreviewMode || AbstractControler.IsExternalViewerMode)
                {
                    AbstractView.AbstractInstance.ShowErrorMessage("INTERNALM3PSYSAZA_ErrorMessage");
                }
                // Returning here means a 401 never reaches the 500 handling below.
                return;
            }
            // Only a 500 with a message key shows that key. DeleteRequest is the only caller that
            // passes one, so other failures are only logged.
            if (errorCode == 500 && !String.IsNullOrEmpty(messageError))
            {
                AbstractView.AbstractInstance.ShowErrorMessage(messageError);
            }
        }
}
