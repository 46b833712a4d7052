/*
 * Carries one read-only value of type T as a Messenger message.
 */
namespace Ixtelin.WPF.Library.MVVM.Messaging
{
	public class NotificationMessage<T>
	{
		public NotificationMessage(T content)
		{
			Content = content;
		}

		public T Content { get; private set; }
	}
}
