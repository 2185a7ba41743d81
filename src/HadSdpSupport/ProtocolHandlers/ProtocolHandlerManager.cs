/*
 * Keeps each loaded protocol handler with a count of how many times it is currently open, all
 * under one lock. LoadHandler creates and initializes a handler once and registers it at count
 * zero. NotifyOpenHandler and NotifyCloseHandler move the count and call the derived hooks only on
 * the steps from zero to one and from one to zero. Derived classes supply handler construction and
 * the connect and disconnect behaviour.
 */
using System;
using System.Collections.Generic;

namespace HadSdpSupport.ProtocolHandlers
{
	/// <summary>
	/// Manages the active protocol instances.
	/// </summary>
	public abstract class ProtocolHandlerManager
	{
		#region Private members

		/// <summary>
		/// Key is the handler instance and value its open count; a key stays present from load on,
		/// even at zero.
		/// </summary>
		private readonly IDictionary<ProtocolHandler, int> handlers = new Dictionary<ProtocolHandler, int>();
		private readonly object lockObject = new object();

		#endregion

		#region Protected constructors

		protected ProtocolHandlerManager()
		{
		}

		#endregion

		#region Public properties

		public IEnumerable<ProtocolHandler> LoadedHandlers
		{
			get
			{
				return this.handlers.Keys;
			}
		} // end of property LoadedHandlers

		public IEnumerable<ProtocolHandler> OpenedHandlers
		{
			get
			{
				// Filtered lazily, so the result reflects the counts at the time it is enumerated.
				return System.Linq.Enumerable.Where(
					this.handlers.Keys,
					key => this.handlers[key] > 0);
			}
		} // end of property OpenedHandlers

		#endregion

		#region Public methods

		public int GetReferenceCount(ProtocolHandler handler)
		{
			int referenceCount = 0;
			bool found;

			if (handler == null)
			{
				throw new ArgumentNullException("handler", "The given protocol handler must not be null.");
			}

			lock (this.lockObject)
			{
				// Throws for a handler not registered by LoadHandler, which also makes both Notify
				// methods reject such a handler.
				found = this.handlers.TryGetValue(handler, out referenceCount);
				if (!found)
				{
					throw new InvalidOperationException("The given protocol handler has not been loaded.");
				}
			}

			return referenceCount;
		} // end of GetReferenceCount

		public ProtocolHandler LoadHandler(Type handlerType)
		{
			ProtocolHandler handler = null;

			if (handlerType == null)
			{
				throw new ArgumentNullException("handlerType", "The given protocol handler type must not be null.");
			}

			lock (this.lockObject)
			{
				// Matched by IsInstanceOfType, so a request for a base type returns an already
				// loaded subclass, e.g. asking for FpgaConfigurationHandler returns a loaded
				// SdpH1FpgaConfigurationHandler; the first matching key wins.
				handler = this.SearchLoadedHandlers(handlerType);
				if (handler == null)
				{
					// A null result is returned as is and not registered.
					handler = this.DoLoadHandler(handlerType);
					if (handler != null)
					{
						handler.Initialize();
						this.handlers.Add(handler, 0);
					}
				}
			}

			return handler;
		} // end of LoadHandler
		#endregion

		#region Internal methods

		internal void NotifyOpenHandler(ProtocolHandler handler)
		{
			lock (this.lockObject)
			{
				// The lock on the same object is re-entered by the same thread, so this nested
				// call does not block.
				int referenceCount = this.GetReferenceCount(handler);
				if (referenceCount == 0)
				{
					this.DoNotifyOpenHandler(handler);
				}
				// Incremented only after the hook returns; if the hook throws, the count stays 0
				// and the next open tries the hook again.
				this.handlers[handler] = referenceCount + 1;
			}
		} // end of NotifyOpenHandler

		internal void NotifyCloseHandler(ProtocolHandler handler)
		{
			lock (this.lockObject)
			{
				int referenceCount = this.GetReferenceCount(handler);
				// Closing a handler whose count is zero does nothing, so extra closes cannot push
				// the count below zero.
				if (referenceCount > 0)
				{
					// Stored before the hook runs, so the hook sees this handler as no longer
					// open; a count of 1 drops to 0 and triggers the hook.
					this.handlers[handler] = referenceCount - 1;
					if (referenceCount == 1)
					{
						this.DoNotifyCloseHandler(handler);
					}
				}
			}
		} // end of NotifyCloseHandler

		#endregion

		#region Protected methods

		protected abstract ProtocolHandler DoLoadHandler(Type handlerType);

		protected virtual void DoNotifyOpenHandler(ProtocolHandler handler)
		{
		}

		protected virtual void DoNotifyCloseHandler(ProtocolHandler handler)
		{
		}

		#endregion

		#region Private methods

		private ProtocolHandler SearchLoadedHandlers(Type handlerType)
		{
			ProtocolHandler found = null;

			foreach (ProtocolHandler handler in this.handlers.Keys)
			{
				if (handlerType.IsInstanceOfType(handler))
				{
					found = handler;
					break;
				}
			}

			return found;
		} // end of SearchLoadedHandlers

		#endregion
	} // end of class ProtocolHandlerManager
} // end of namespace HadSdpSupport.ProtocolHandlers
