using HadSdpSupport.Boards;

namespace HadSdpSupport
{
	/// <summary>
	/// Represents the interface to HAD and SDP systems.
	/// </summary>
	public static class Hardware
	{
		static Hardware()
		{
			// Built once on first use of Hardware; every caller shares this single manager
			// instance.
			ControllerBoardManager = new HadSdpBoardManager();
		}

		/// <summary>
		/// Gets an object to interface and control HAD/SDP boards.
		/// </summary>
		public static IControllerBoardManager ControllerBoardManager { get; private set; }
	}
}
