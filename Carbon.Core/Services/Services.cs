namespace Carbon.Core.Services
{
	/// <summary>
	/// A user of a service of type T, which is handed in by Bind and taken back by Unbind.
	/// </summary>
	public interface IUse<T>
	{
		void Bind(T service);
		void Unbind(T service);
	}

	/// <summary>
	/// A service that is set up before it is used and torn down after.
	/// </summary>
	public interface ISetUp
	{
		void SetUp();
		void TearDown();
	}
}
