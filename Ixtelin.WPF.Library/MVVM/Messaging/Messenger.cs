/*
 * Keeps a locked list of recipient, message type and action. Send copies the matching entries
 * under the lock and calls them outside it. An action may therefore register or unregister without
 * deadlock, and such a change only affects later sends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtelin.WPF.Library.MVVM.Messaging
{
	/// <summary>
	/// Hands a message to every action registered for its exact type.
	/// </summary>
	public class Messenger
	{
		private readonly List<Tuple<object, Type, Delegate>> _registrations = new List<Tuple<object, Type, Delegate>>();

		public static Messenger Default { get; } = new Messenger();

		public void Register<TMessage>(object recipient, Action<TMessage> action)
		{
			lock (_registrations)
			{
				_registrations.Add(Tuple.Create(recipient, typeof(TMessage), (Delegate)action));
			}
		}

		public void Send<TMessage>(TMessage message)
		{
			List<Tuple<object, Type, Delegate>> targets;
			lock (_registrations)
			{
				targets = _registrations.Where(r => r.Item2 == typeof(TMessage)).ToList();
			}
			foreach (Tuple<object, Type, Delegate> target in targets)
			{
				((Action<TMessage>)target.Item3)(message);
			}
		}

		public void Unregister(object recipient)
		{
			lock (_registrations)
			{
				// Removes every registration of the recipient, for any message type, compared by
				// reference.
				_registrations.RemoveAll(r => r.Item1 == recipient);
			}
		}
	}
}
