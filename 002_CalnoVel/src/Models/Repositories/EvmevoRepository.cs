/*
 * Gives each model type one process-wide repository. Every call goes to a single shared
 * implementation per T, held in a static field. That field is filled on first use with an
 * EvmevoRestRepository<T>, or replaced through the Instance setter or SetMock. Each instance
 * method is a thin pass-through to Instance, so any number of EvmevoRepository<T> objects share
 * the same backing repository. ResetMock clears the field, so the next read of Instance builds a
 * fresh REST repository.
 */
using System;
using System.Collections.Generic;
using CalnoVel.Managers;
using CalnoVel.Models.Serialization;
using RestSharp;

namespace CalnoVel.Models.Repositories {
	public class EvmevoRepository<T> : IEvmevoRepository<T> where T : EvmevoModel {

		/// <summary>
		/// Static in a generic class, so each closed T such as Profile or Delegator has its own
		/// field.
		/// </summary>
		private static IEvmevoRepository<T> _impl;

		public static IEvmevoRepository<T> Instance {
			get {
				// Builds and stores the REST repository only when the field is null, so setting
				// Instance to null has the same effect as ResetMock.
				return EvmevoRepository<T>._impl = EvmevoRepository<T>._impl ?? new EvmevoRestRepository<T>();
			}
			set {
				EvmevoRepository<T>._impl = value;
			}
		}

		/// <summary>
		/// Same effect as the Instance setter: later calls for this T reach the given repository
		/// until ResetMock or another assignment.
		/// </summary>
		public static void SetMock(IEvmevoRepository<T> repo) {
			EvmevoRepository<T>._impl = repo;
		}

		public static void ResetMock() {
			EvmevoRepository<T>._impl = null;
		}

		public void Create(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			// The instance methods go through Instance, so the REST repository is built on first use
			// if neither Instance has been read nor SetMock called.
			EvmevoRepository<T>.Instance.Create(model, ok, error, useSessionID);
		}

		public void Update(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.Update(model, ok, error, useSessionID);
		}

		public void Put(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.Put(model, ok, error, useSessionID);
		}

		/// <summary>
		/// Passes useModelIdOnly and useModel through unchanged; the implementation decides what
		/// they do.
		/// </summary>
		public void Delete(T model, Action ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true, bool useModelIdOnly = true, bool useModel = false) {
			EvmevoRepository<T>.Instance.Delete(model, ok, error, useSessionID, useModelIdOnly, useModel);
		}

		public void Remove(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.Remove(model, ok, error, useSessionID);
		}

		public void LoadById(T model, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.LoadById(model, ok, error, useSessionID);
		}

		public void Load(T model, IDictionary<string, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.Load(model, parameters, ok, error, useSessionID);
		}

		public void LoadByPost(T model, IDictionary<string, object> parameters, Action<IList<T>> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.LoadByPost(model, parameters, ok, error, useSessionID);
		}

		public void Get(T model, IDictionary<string, object> parameters, Action<T> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.Get(model, parameters, ok, error, useSessionID);
		}

		public void GetRaw(T model, IDictionary<string, object> parameters, Action<string> ok, Action<IEvmevoRepositoryError> error, bool useSessionID = true) {
			EvmevoRepository<T>.Instance.GetRaw(model, parameters, ok, error, useSessionID);
		}
	}
}
