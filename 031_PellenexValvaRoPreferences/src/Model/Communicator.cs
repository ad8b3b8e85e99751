namespace Pellenex.ValvaRo.Preferences.Model
{
    using Pellenex.ValvaRo.Preferences.Mediate;

    /// <summary>
    /// Holder of the one mediator shared by all parts of the preferences.
    /// </summary>
    public static class Communicator
    {
        private static readonly Mediator preferenceCommunicator = new Mediator();

        public static Mediator PreferenceCommunicator
        {
            get { return preferenceCommunicator; }
        }
    }
}
