// Stand-in for Crashlytics crash reporting: records the user identifier instead of sending it.
namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		public static string UserIdentifier { get; private set; }

		public static void SetUserIdentifier(string identifier) => UserIdentifier = identifier;
	}
}
