// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.GamerServices): the system guide, written from the game's calls.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The system guide. It is never shown, and as a billing stand-in it answers unpaid: the game
    /// runs as a trial unless a test's own code sets <see cref="SimulateTrialMode"/> to false.
    /// </summary>
    public static class Guide
    {
        /// <summary>False: the guide is never open.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// True (unpaid) unless <see cref="SimulateTrialMode"/> has been set to false.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// What IsTrialMode answers; true until a test's own call sets it. No setting, argument or
        /// environment value changes it.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        /// <summary>Would show the sign-in panes: does nothing.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>Would open the marketplace: does nothing, so no purchase completes.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
