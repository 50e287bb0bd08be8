// Stand-in for the Firebase SDK's core (Firebase.FirebaseApp, DependencyStatus): Google Play
// services are always available, so the dependency check answers Available.
using System;
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus { Available, UnavailableOther }

	public sealed class FirebaseApp
	{
		public static DependencyStatus CheckDependencies()
		{
			Console.WriteLine("[Firebase] CheckDependencies Available");
			return DependencyStatus.Available;
		}

		public static Task FixDependenciesAsync()
		{
			Console.WriteLine("[Firebase] FixDependenciesAsync");
			return Task.CompletedTask;
		}
	}
}
