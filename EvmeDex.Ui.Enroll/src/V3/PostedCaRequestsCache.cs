/*
 * Stores CA requests together with their key containers, keyed by form id, for later lookup. Add
 * rejects a null request and an empty Guid, and Dictionary.Add throws on a duplicate id. Looking
 * up an unknown id returns null for both parts instead of throwing.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Enroll.Client;
using EvmeDex.PInvoke.CryptoApi;

namespace EvmeDex.Ui.Enroll.V3
{
	internal class PostedCaRequestsCache
	{
		private readonly Dictionary<Guid, CacheItem?> cache_ = new Dictionary<Guid, CacheItem?>();

		public void Add(Guid formId, ImmutableCaRequest caRequest, KeyContainerDescriptor keyContainer)
		{
			if (caRequest == null)
			{
				throw new ArgumentNullException("caRequest");
			}

			if (formId.Equals(Guid.Empty))
			{
				throw new ArgumentException("Нулевой Guid является недопустимым значением ключа.", "formId");
			}

			cache_.Add(formId, new CacheItem(caRequest, keyContainer));
		}

		public ImmutableCaRequest FindCaRequest(Guid formId)
		{
			return Find(formId).CaRequest;
		}

		public KeyContainerDescriptor FindKeyContainer(Guid formId)
		{
			return Find(formId).KeyContainer;
		}

		private CacheItem Find(Guid formId)
		{
			CacheItem? cacheItem;
			cache_.TryGetValue(formId, out cacheItem);
			// A missing id leaves cacheItem null, so a blank item with both fields null is
			// returned.
			return cacheItem ?? new CacheItem(null, null);
		}

		private struct CacheItem
		{
			public readonly ImmutableCaRequest CaRequest;
			public readonly KeyContainerDescriptor KeyContainer;

			public CacheItem(ImmutableCaRequest caRequest, KeyContainerDescriptor keyContainer)
			{
				CaRequest = caRequest;
				KeyContainer = keyContainer;
			}
		}
	}
}
