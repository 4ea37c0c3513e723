/*
 * Puts the machine into a speed test. The state is built with a server list and a test type,
 * starts the test through the diagnostics manager on entry, and on exit resets the GUI test
 * buttons. A completed test moves the machine to Disconnected, while a finished static-data load
 * keeps it in this state.
 */
using System;
using System.Collections.ObjectModel;
using QUALAREN.Diagnostics;
using ELDERIA;

namespace QUALAREN.StateMachine
{
    class StateSpeedTest : State
    {
        readonly StateSpeedTestArgs _args;

        public StateSpeedTest(IManagerProvider managerProvider, StateSpeedTestArgs args) :
                              base(StateMachineStateId.SpeedTest, managerProvider)
        {
            // StateCreate passes null when no arguments were stored for SpeedTest, so that case
            // fails here.
            if (args == null)
                throw new ArgumentNullException("args");

            Logger.WriteLine(DebugSink.Client, "\n*\n*\n* Entering SPEED TEST state \n*\n*\n");
            Logger.WriteLine(DebugSink.Client, "StateSpeedTest.StateSpeedTest(): speedTestType = " + args.SpeedTestType.ToString());

            _args = args;
        }

        public override void OnEntry()
        {
            ManagerProvider.DiagnosticsManager.SpeedTestStart(_args.Servers, _args.SpeedTestType);
        }

        public override void OnExit()
        {
            Logger.WriteLine(DebugSink.Client, "\n*\n*\n* Leaving SPEED TEST state \n*\n*\n");
            ManagerProvider.VpnClientGui.RenameTestButtons(false);
            ManagerProvider.VpnClientGui.EnableTestButtons(true);
        }

        public override Transition HandleEvent(SpeedTestCompletedEvent e)
        {
            // The default autoReconnect is used, so StateDisconnected is built with UserRequested
            // and AutoReconnect false.
            return new TransitionToStateDisconnected(DisconnectRequestReason.UserRequested);
        }

        public override Transition HandleEvent(LoadStaticDataCompletedEvent e)
        {
            // Returning the current Id makes EventHandle keep this state object: no OnExit, no new
            // state and no second test start.
            return new TransitionToSameState(Id);
        }
    }

    /// <summary>
    /// Immutable argument bundle that reaches StateSpeedTest through the machine's argument
    /// repository; servers must not be null, but the collection's contents are not checked.
    /// </summary>
    public class StateSpeedTestArgs
    {
        readonly ReadOnlyCollection<Server> _servers;
        readonly SpeedTestType speedTestType;

        public StateSpeedTestArgs(ReadOnlyCollection<Server> servers, SpeedTestType speedTestType)
        {
            if (servers == null)
                throw new ArgumentNullException("servers");

            _servers = servers;
            this.speedTestType = speedTestType;
        }

        public ReadOnlyCollection<Server> Servers
        {
            get { return _servers; }
        }

        public SpeedTestType SpeedTestType
        {
            get { return speedTestType; }
        }
    }
}
