/*
 * Declares callback-based data access for one model type T: every call returns nothing and reports
 * either through ok or through an IEvmevoRepositoryError callback, and every call takes
 * useSessionID, which is true unless the caller says otherwise.
 */
using System;
using System.Collections.Generic;

namespace CalnoVel.Models.Repositories
{
    public interface IEvmevoRepository<T>
    {
        void Create(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Update(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Put(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Remove(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        /// <summary>
        /// Unlike the other calls, Delete's ok carries no model; useModelIdOnly defaults to true
        /// and useModel to false.
        /// </summary>
        void Delete(T model, Action ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool useModelIdOnly = true, bool useModel = false);

        void LoadById(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        /// <summary>
        /// Load and LoadByPost hand ok a list of models, while Get and LoadById hand it a single
        /// one.
        /// </summary>
        void Load(T model, IDictionary<string, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void LoadByPost(T model, IDictionary<string, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        void Get(T model, IDictionary<string, object> parameters, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);

        /// <summary>
        /// Like Get, but hands back the response text as it came.
        /// </summary>
        void GetRaw(T model, IDictionary<string, object> parameters, Action<string> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true);
    }
}
