/*
 * Forwards every create, update, delete and load call to one static backend per model type T, so
 * callers can use any facade instance interchangeably. The backend is built lazily as an
 * EvmevoRestRepository<T> the first time Instance is read. It can be replaced through the Instance
 * setter or SetMock, and cleared with ResetMock, after which the next read builds a fresh REST
 * backend. Because the backend lives in a static field of a generic class, each closed type such
 * as EvmevoRepository<A> has its own backend. Replacing it changes behaviour for every caller of
 * that T at once.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace RenveDex.Models.Repositories
{
    public class EvmevoRepository<T> : IEvmevoRepository<T> where T : EvmevoModel
    {
        /// <summary>
        /// Static fields in a generic class are separate for each type argument, so mocking the
        /// repository for one model type leaves the others on their own backends.
        /// </summary>
        private static IEvmevoRepository<T> _impl;

        public static IEvmevoRepository<T> Instance 
        {
            get 
            {
                // This is a check-then-assign: the REST backend is created only when nothing has
                // been set, and an injected backend is kept as long as it is not null.
                if (_impl == null)
                    _impl = new EvmevoRestRepository<T>();

                return _impl;
            }
            set { _impl = value; }
        }

        /// <summary>
        /// Has the same effect as assigning Instance; it stays in place until ResetMock or another
        /// assignment.
        /// </summary>
        public static void SetMock(IEvmevoRepository<T> repo)
        {
            _impl = repo;
        }

        /// <summary>
        /// This only clears the field, so the next call through Instance builds a new REST backend
        /// rather than restoring any earlier one.
        /// </summary>
        public static void ResetMock()
        {
            _impl = null;
        }

        public void Create(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool loadResponse = false)
        {
            // Instance methods go through Instance, so the REST backend is built on first use if
            // neither Instance has been read nor SetMock called.
            Instance.Create(model, ok, error, useSessionID, loadResponse);
        }

        
        public void Update(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true )
        {
            Instance.Update(model, ok, error, useSessionID);
        }

        
        public void Put(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true)
        {
            Instance.Put(model, ok, error, useSessionID);
        }
        
        /// <summary>
        /// All three flags pass through unchanged; their meaning is decided entirely by the backend
        /// in Instance.
        /// </summary>
        public void Delete(T model, Action ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool useModelIdOnly = true, bool useModel = false) 
        {
            Instance.Delete(model, ok, error, useSessionID, useModelIdOnly, useModel);
        }
        
        public void Remove(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true )
        {
            Instance.Remove(model, ok, error, useSessionID);
        }
        
        public void LoadById(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool loadResponse = false)
        {
            Instance.LoadById(model, ok, error, useSessionID, loadResponse);
        }
        
        /// <summary>
        /// The parameters dictionary and removePrevious flag are passed through untouched; the list
        /// handed to ok comes straight from the backend.
        /// </summary>
        public void Load(T model, IDictionary<String, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool removePrevious = false)
        {
            Instance.Load(model, parameters, ok, error, useSessionID, removePrevious);
        }
        
        public void LoadByPost( T model, IDictionary<String, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true )
        {
            Instance.LoadByPost(model, parameters, ok, error, useSessionID);
        }
        
        public void Get(T model, IDictionary<String, object> parameters, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool ignoreCache = false)
        {
            Instance.Get(model, parameters, ok, error, useSessionID, ignoreCache);
        }
    }
}
