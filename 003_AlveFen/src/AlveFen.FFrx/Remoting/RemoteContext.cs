/*
 * Connects local objects and proxies over an IRemoteConnection. A call on a proxy from
 * CreateRemoteService becomes a request message holding a service id, a method name and the
 * arguments; it is serialized and sent, and the reply becomes a return value or a RemoteException.
 * Incoming requests reach OnResponse, which the constructor installs as the connection's callback.
 * They are run by reflection on the object registered under the same id. Peers must agree on ids:
 * RegisterService on one side must match CreateRemoteService on the other.
 */
using AlveFen.FFrx.Proxy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace AlveFen.FFrx.Remoting
{
    public class RemoteContext : IInvocationHandler
	{
		private readonly IRemoteConnection connection;
		/// <summary>
		/// Maps each proxy handed out by CreateRemoteService to the service id it calls on the
		/// peer.
		/// </summary>
		internal Dictionary<object, int> proxys;
		/// <summary>
		/// Services this side answers for, keyed by the id a peer's request names.
		/// </summary>
		internal Dictionary<int, object> locals;

		public RemoteContext(IRemoteConnection connection)
		{
			this.connection = connection;
			// With TcpBaseConnection the setter throws when a handler is already set, so only one
			// context can serve a connection.
			this.connection.OnResponse = OnResponse;
			this.proxys = new Dictionary<object, int>();
			this.locals = new Dictionary<int, object>();
		}

		private byte[] OnResponse(byte[] request)
		{
			var message = DeserializeMessage(request);
			if(message != null && message is RemoteInvokeRequestMessage)
			{
				return SerializeMessage(InvokeFromRemote((RemoteInvokeRequestMessage)message));
			}
			// Anything that is not a request, including null, gets an empty reply.
			return new byte[0];
		}

		private RemoteInvokeResponseMessage InvokeFromRemote(RemoteInvokeRequestMessage message)
		{
			var response = new RemoteInvokeResponseMessage();
			try
			{
				object service;
				if(this.locals.TryGetValue(message.Id, out service))
				{
					// GetMethod looks up by name only, so an overloaded or missing name fails here
					// and returns as an error response. DoNotWrapExceptions lets the target's own
					// exception reach the catch instead of a TargetInvocationException.
					response.Result = service.GetType().GetMethod(message.MethodName)
						.Invoke(service, BindingFlags.DoNotWrapExceptions, null, message.Arguments, null);
				}
				else throw new InvalidOperationException("Invalid Service-Id!");
			}
			catch(Exception ex)
			{
				// Only the type name and message cross the wire, never the exception object.
				response.ExceptionType = ex.GetType().ToString();
				response.ExceptionMsg = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// The proxy must come from CreateRemoteService on this context, or the dictionary lookup
		/// throws KeyNotFoundException.
		/// </summary>
		object IInvocationHandler.Invoke(object proxy, MethodInfo method, params object[] arguments)
		{
			var request = new RemoteInvokeRequestMessage
			{
				Id = this.proxys[proxy],
				MethodName = method.Name,
				Arguments = arguments,
			};

			var response = (RemoteInvokeResponseMessage)this.Request(request);
			if(response.ExceptionType != null)
			{
				// The caller sees a RemoteException with text like "System.ArgumentException:
				// message", not the original exception type.
				throw new RemoteException(response.ExceptionType + ": " + response.ExceptionMsg);
			}
			return response.Result;
		}

		public void RegisterService(object service, int serviceId = 0)
		{
			// Registering again under an existing id replaces the earlier service.
			this.locals[serviceId] = service;
		}

		public T CreateRemoteService<T>(int serviceId = 0)
		{
			var proxy = ProxyFactory.CreateProxy(typeof(T), this);
			this.proxys[proxy] = serviceId;
			return (T)proxy;
		}

		protected virtual byte[] SerializeMessage(object message)
		{
			using(var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, message);
				return stream.ToArray();
			}
		}

		protected virtual object DeserializeMessage(byte[] message)
		{
			using(var stream = new MemoryStream(message))
			{
				return new BinaryFormatter { Binder = new MessageBinder() }.Deserialize(stream);
			}
		}

		// a message holds the remoting's own classes, enum values and what the formatter writes as values
		// (numbers, strings, dates, arrays of them): no other type is created from a peer's bytes
		private class MessageBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				var type = Type.GetType(typeName + ", " + assemblyName);
				if(type == typeof(RemoteInvokeRequestMessage) || type == typeof(RemoteInvokeResponseMessage)
					|| type == typeof(RemotePointer) || (type != null && type.IsEnum))
				{
					return type;
				}
				throw new SerializationException("Invalid Message-Type " + typeName + "!");
			}
		}

		private object Request(object message)
		{
			// Blocks for as long as the connection's Request waits for the reply.
			return this.DeserializeMessage(this.connection.Request(SerializeMessage(message)));
		}
	}
}
