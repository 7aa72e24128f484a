/*
 * Declares a generic callback-based repository: each operation takes a model of type T plus
 * success and error callbacks, and useSessionID defaults to true on every method.
 */
using System;
using System.Collections.Generic;

namespace RenveDex.Models.Repositories
{
    public interface IEvmevoRepository<T>
    {
        void Create(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool loadResponse = false);

        void Update(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Put(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Remove(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        /// <summary>
        /// Unlike the other methods, success here is a plain Action with no model; useModelIdOnly
        /// defaults to true and useModel to false.
        /// </summary>
        void Delete(T model, Action ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool useModelIdOnly = true, bool useModel = false);

        void LoadById(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool loadResponse = false);

        /// <summary>
        /// Load and LoadByPost hand back a list, while Get and LoadById hand back a single T.
        /// </summary>
        void Load(T model, IDictionary<string, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool removePrevious = false);

        void LoadByPost(T model, IDictionary<string, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Get(T model, IDictionary<string, object> parameters, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool ignoreCache = false);
    }
}
