using System.Threading.Tasks;

namespace Challenger.Interface
{
	/// <summary>
	/// Contract with an asynchronous StartAsync returning a Task and a synchronous Stop.
	/// </summary>
	public interface INotificationReciver
    {
		Task StartAsync();

		void Stop();
	}
}
