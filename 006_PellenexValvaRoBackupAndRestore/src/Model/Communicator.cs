/*
 * Holds one Mediator for the whole program, created on first read. The private constructor's only
 * job is to assign the static field, so every BackupAndRestoreCommunicator read after the first
 * returns the same instance.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using Pellenex.ValvaRo.BackupAndRestore.Mediate;

    public sealed class Communicator
    {
        private static Mediator backupAndRestoreCommunicator;

        private Communicator()
        {
            backupAndRestoreCommunicator = new Mediator();
        }

        public static Mediator BackupAndRestoreCommunicator
        {
            get
            {
                if (backupAndRestoreCommunicator == null)
                {
                    new Communicator();
                }

                return backupAndRestoreCommunicator;
            }

            private set
            {
                backupAndRestoreCommunicator = value;
            }
        }
    }
}
