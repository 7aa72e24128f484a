/*
 * Sends create, read, update and delete requests for a model type T through RestRequestManager.
 * Each method looks up T's ResourceInfo and fills URL placeholders from the model's bindings,
 * adding {id} where the model's own id is needed. It optionally adds the session header, then
 * hands the request to Execute together with success and error callbacks. Successful replies are
 * parsed from the wire format into a T or a list of T. Failures are wrapped in an
 * EvmevoRestRepositoryError when an error callback is given. Load alone keeps a per-type counter
 * so that a newer request can suppress replies to older ones.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RenveDex.Managers;
using RenveDex.Models.Serialization;
using RenveDex.Models.Attributes;

namespace RenveDex.Models.Repositories
{
    public class EvmevoRestRepository<T> : IEvmevoRepository<T> where T : EvmevoModel
    {
        private const string HEADER_JUG_SESSION_ID = "X-Session-ID";
        /// <summary>
        /// Returns an empty dictionary unless UserManager has a user and the session id is
        /// non-null; only then is X-Session-ID added.
        /// </summary>
        private static Dictionary<string, string> GetHeaderOfSessionId()
        {
            Dictionary<string, string> headerDict = new Dictionary<string, string>();
            string sessionId = null;
            if (UserManager.Instance.GetUser() != null)
            {
                sessionId = Managers.Juggernaut.JuggernautManager.Instance.SessionID;
            }

            if (sessionId != null)
            {
                headerDict.Add(HEADER_JUG_SESSION_ID, sessionId);
            }

            return headerDict;
        }

        // Numbers each Load of T; replacingLoad is the last one made with removePrevious.
        private static int loadCount, replacingLoad;

        /// <summary>
        /// With a target (loadResponse), the response is copied onto it; otherwise a new T is read.
        /// </summary>
        private static T FromWire(string ret, T target)
        {
            // JsonMapper.ToObject parses ret, and UpdateEvmevoModel receives both the parsed tree
            // and the raw text; its result is cast back to T.
            return target == null ? EvmevoSerialization.Instance.FromWire<T>(ret)
                : (T)EvmevoJsonDeserializer.UpdateEvmevoModel(target, LitJson.JsonMapper.ToObject(ret), ret);
        }

        /// <summary>
        /// Both callbacks may be null. The response is deserialized into a new T, or with
        /// loadResponse into the model passed in, which ok then receives.
        /// </summary>
        public void Create(
            T model,
            Action<T> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true,
            bool loadResponse = false
        ) {
            // ToWire(model) becomes the JSON body and the model's bindings fill the URL. With
            // useSessionID false, the headers argument is null.
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, ri.ResourceURL,
                (int)RestRequestManager.RestOperation.Create, useSessionID ? GetHeaderOfSessionId() : null,
                EvmevoSerialization.Instance.ExpandURLParameterBindings(model),
                RestRequestManager.REQUEST_TYPE_JSON,
                EvmevoSerialization.Instance.ToWire(model),
                (ret) => {
                    if (ok != null)
                    {
                        ok(FromWire(ret, loadResponse ? model : null));
                    }
                },
                (errorCode, message) => {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

        public void Update(
            T model,
            Action<T> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true
        ) {
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            // {id} is appended to the template and filled from model.Id after the bindings are
            // expanded, so it overrides any binding named id. For a ResourceURL of "contacts" the
            // template becomes "contacts/{id}". ok receives a T parsed from the reply, not the
            // model that was sent.
            var resourceURL = ri.ResourceURL + "/{id}";
            IDictionary<string, object> paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            paramDict["id"] = model.Id;
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, resourceURL,
                (int)RestRequestManager.RestOperation.Update, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict,
                RestRequestManager.REQUEST_TYPE_JSON,
                EvmevoSerialization.Instance.ToWire(model),
                (ret) => {
                    ok(EvmevoSerialization.Instance.FromWire<T>(ret));
                },
                (errorCode, message) => {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

        /// <summary>
        /// Sends the same Update operation as Update, but to the plain resource URL, so only the
        /// model's own bindings place the resource.
        /// </summary>
        public void Put(
            T model,
            Action<T> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true
        ) {
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            IDictionary<string, object> paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);

            RestRequestManager.Instance.Execute(
                ri.ResourceHost, ri.ResourceURL,
                (int)RestRequestManager.RestOperation.Update, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict,
                RestRequestManager.REQUEST_TYPE_JSON,
                EvmevoSerialization.Instance.ToWire(model),
                (ret) => {
                    ok(EvmevoSerialization.Instance.FromWire<T>(ret));
                },
                (errorCode, message) => {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

        public void Delete(
            T model,
            Action ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true,
            bool useModelIdOnly = true,
            bool useModel = false)
        {
            // useModelIdOnly wins when both flags are set and targets {id}. useModel alone fills
            // only the bindings, and with both flags false no parameter dictionary is sent. The
            // request has no body, and the reply is ignored before ok runs.
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            string resourceURL;
            IDictionary<string, object> paramDict = null;
            if (useModelIdOnly)
            {
                resourceURL = ri.ResourceURL + "/{id}";
                paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
                paramDict["id"] = model.Id;
            }
            else if (useModel)
            {
                paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
                resourceURL = ri.ResourceURL;
            }
            else
            {
                resourceURL = ri.ResourceURL;
            }
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, resourceURL,
                (int)RestRequestManager.RestOperation.Remove, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict, null,
                (ret) => {
                    ok();
                },
                (errorCode, message) => {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

        /// <summary>
        /// This requires a binding for the modelId and a {id} embedded 
        /// in the URL.  Realistically this is used to delete an association
        /// between contact and group and we need both ids to handle it.
        /// </summary>
        public void Remove(
            T model,
            Action<T> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true)
        {
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            // Unlike Delete, every URL parameter comes from the model's bindings, and the reply is
            // parsed into a T for ok.
            IDictionary<string, object> paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);

            RestRequestManager.Instance.Execute(
                ri.ResourceHost, ri.ResourceURL,
                (int)RestRequestManager.RestOperation.Remove, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict,
                null,
                (ret) => {
                    ok(EvmevoSerialization.Instance.FromWire<T>(ret));
                },
                (errorCode, message) => {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }


        /// <summary>
        /// Load all models. removePrevious drops the results of earlier Loads of T still in
        /// flight, so an older reply arriving late cannot follow this one.
        /// </summary>
        public void Load(
            T model,
            IDictionary<string, object> queryParams,
            Action<IList<T>> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true,
            bool removePrevious = false
        ) {
            // Interlocked gives each Load of this T a unique, increasing number. loadCount and
            // replacingLoad are static in a generic class, so each closed type T has its own pair.
            int load = Interlocked.Increment(ref loadCount);
            if (removePrevious)
            {
                replacingLoad = load;
            }
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            IDictionary<string, object> paramDict = null;
            // Without a model no bindings are expanded. queryParams go in the argument position
            // that Delete and LoadById fill with null.
            if (model != null)
            {
                paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            }
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, ri.ResourceURL,
                (int)RestRequestManager.RestOperation.Read, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict,
                queryParams,
                (ret) =>
                {
                    // Trace: Load 1 and Load 2 both pass removePrevious, so replacingLoad is 2.
                    // Load 1's late reply fails 1 >= 2 and is dropped, while Load 2's passes. A
                    // later Load 3 without the flag still passes, since 3 >= 2. Error replies are
                    // not filtered by this check.
                    if (load >= replacingLoad)
                    {
                        ok(EvmevoSerialization.Instance.ListFromWire<T>(ret));
                    }
                },
                (errorCode, message) =>
                {

                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );

        }

        public void LoadByPost(
            T model,
            IDictionary<string, object> queryParams,
            Action<IList<T>> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true
        ) {
            // Same as Load but sent with the Create operation, and the reply is not checked
            // against the load counter.
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            IDictionary<string, object> paramDict = null;
            if (model != null)
            {
                paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            }
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, ri.ResourceURL,
                (int)RestRequestManager.RestOperation.Create, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict,
                queryParams,
                (ret) =>
                {
                    ok(EvmevoSerialization.Instance.ListFromWire<T>(ret));
                },
                (errorCode, message) =>
                {

                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

        public void LoadById(
            T model,
            Action<T> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true,
            bool loadResponse = false
        ) {
            // Builds the {id} URL the way Update does but reads. With loadResponse the reply is
            // merged into model through FromWire instead of creating a new T.
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            var resourceURL = ri.ResourceURL + "/{id}";
            IDictionary<string, object> paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            paramDict["id"] = model.Id;
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, resourceURL,
                (int)RestRequestManager.RestOperation.Read, useSessionID ? GetHeaderOfSessionId() : null,
                paramDict,
                null,
                (ret) =>
                {
                    ok(FromWire(ret, loadResponse ? model : null));
                },
                (errorCode, message) =>
                {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

        public void Get(
            T model,
            IDictionary<string, object> queryParams,
            Action<T> ok,
            Action<IEvmevoRepositoryError> error,
            bool useSessionID = true,
            bool ignoreCache = false
        ) {
            // Like Load, but the response is parsed as a single T instead of a list. ignoreCache
            // asks every HTTP cache on the way to fetch the reply from the server again.
            var ri = EvmevoSerialization.Instance.GetResourceInfo<T>();
            var resourceURL = ri.ResourceURL;
            IDictionary<string, object> paramDict = null;
            if (model != null)
            {
                paramDict = EvmevoSerialization.Instance.ExpandURLParameterBindings(model);
            }
            // Without the session header an empty dictionary is used instead of null, so
            // Cache-Control can still be added.
            var headers = useSessionID ? GetHeaderOfSessionId() : new Dictionary<string, string>();
            if (ignoreCache)
            {
                headers["Cache-Control"] = "no-cache";
            }
            RestRequestManager.Instance.Execute(
                ri.ResourceHost, resourceURL,
                (int)RestRequestManager.RestOperation.Read, headers,
                paramDict,
                queryParams,
                (ret) =>
                {
                    ok(EvmevoSerialization.Instance.FromWire<T>(ret));
                },
                (errorCode, message) =>
                {
                    if (error != null)
                    {
                        error(new EvmevoRestRepositoryError
                        {
                            Code = errorCode,
                            Message = message
                        });
                    }
                }
            );
        }

    }
}
