// Stand-in for the Firebase Unity SDK core: the dependency check answers Available (no Google Play services to fix here).
using System.Threading.Tasks;

namespace Firebase
{
	public enum DependencyStatus
	{
		Available = 0,
		UnavailableOther = 7,
	}

	public sealed class FirebaseApp
	{
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync() {
			return Task.FromResult(DependencyStatus.Available);
		}
	}
}
