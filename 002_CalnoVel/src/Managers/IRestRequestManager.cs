/*
 * Declares the REST calls as two Execute overloads that return nothing and answer only through
 * their success or failure callbacks: one sends parameter dictionaries, the other a request body
 * of a given body type.
 */
using System;
using System.Collections.Generic;

namespace CalnoVel.Managers
{
    /// <summary>
    /// The REST calls the add-in's repositories and sign-in make.
    /// </summary>
    public interface IRestRequestManager
    {
        void SetAuthToken(string token);

        void Execute(Uri url, string resourceUrl, int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            IDictionary<string, object> httpParams,
            Action<string> success, Action<int, string> failure);

        /// <summary>
        /// Same shape as the overload above, but the body is passed as text with an int that says
        /// its type, in place of the httpParams dictionary.
        /// </summary>
        void Execute(Uri url, String resourceUrl, int method,
            IDictionary<string, string> headers,
            IDictionary<string, object> urlSegmentParameters,
            int requestBodyType, string requestBody,
            Action<string> success, Action<int, string> failure);
    }
}
