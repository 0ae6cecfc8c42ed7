// Stand-in for KillNicelyCmdProg: stops the given process (the Windows console Ctrl+C is not available here).
using System.Diagnostics;

namespace KillNicelyCmdProg {
	public static class Experiments {
		public static void StopProgramByAttachingToItsConsoleAndIssuingCtrlCEvent(Process proc) {
			proc.Kill();
			proc.WaitForExit();
		}
	}
}
