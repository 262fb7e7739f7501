/*
 * Shutdown choices for frmShuttingDown, where only the two TurnOff kinds cut the power.
 */
namespace Ticketer.SystemInit
{
	public enum ShutDownKind
	{
		None,
		StartApps,
		TurnOff,
		TurnOffWithTimedWake,
		JustExit
	}
}
