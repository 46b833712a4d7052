/*
 * Holds one GameBoostService, created once and shared by every caller.
 */
namespace Ixtelin.Evnelia.Services
{
	public static class ServiceLocator
	{
		public static GameBoostService GameBoostService { get; } = new GameBoostService();
	}
}
