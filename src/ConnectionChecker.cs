/*
 * Polls internet reachability on a thread-pool timer and reports changes through StatusChanged.
 * The timer is created stopped, and StartChecking makes it fire at once and then once per period.
 * Each tick asks the helper about each test URL on a worker task, in order, and reports Online as
 * soon as any URL answers. Only a status that differs from CurrentStatus is stored and raised.
 * _isChecking is shared between ticks, so only one check runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Utils {
    public class ConnectionChecker : IConnectionChecker {
        /// <summary>
        /// Any() stops at the first URL that reports Online, so the later URL is probed only when
        /// the earlier one fails.
        /// </summary>
        private readonly IEnumerable<string> _testUrls = new[] {
            "http://steamcommunity.com/app/221100/workshop/",
            "http://www.google.com"
        };

        private readonly IConnetionHelper _connHelper = new ConnectionHelper();

        private readonly System.Threading.Timer _timer;

        private int _isChecking;

        public ConnectionChecker() {
            // Both due time and period are Infinite, so no tick fires until StartChecking is
            // called.
            _timer = new System.Threading.Timer(_timer_Tick, null, Timeout.Infinite, Timeout.Infinite);
            // The status starts as Online, so a first check that finds the network up raises
            // nothing, while one that finds it down raises Offline.
            CurrentStatus = ConnectionStatus.Online;
        }

        public event EventHandler<EventArgs<ConnectionStatus>> StatusChanged;

        public ConnectionStatus CurrentStatus { get; private set; }

        /// <summary>
        /// Lets a different helper be supplied. Chaining to this() keeps the timer setup.
        /// </summary>
        internal ConnectionChecker( IConnetionHelper helper) : this() {
            if (helper == null) {
                throw new ArgumentNullException( "helper" );
            }
            _connHelper = helper;
        }


        /// <summary>
        /// Restarts the schedule: the zero due time runs the first check immediately, then one runs
        /// every checkingPeriod.
        /// </summary>
        public void StartChecking(TimeSpan checkingPeriod) {
            StopChecking();
            _timer.Change(TimeSpan.Zero, checkingPeriod);
        }

        public void StopChecking() {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private async void _timer_Tick(object state) {
            // A tick that comes while the previous one still runs is skipped, so a slow check
            // cannot overwrite a newer status or raise events out of order.
            if (Interlocked.Exchange(ref _isChecking, 1) == 1) return;
            var lastState = CurrentStatus;
            // The blocking network probes run on a separate task, so the timer callback only
            // awaits their combined result.
            var result =
                await
                    Task<ConnectionStatus>.Factory.StartNew(() =>
                        _testUrls.Any(testUrl => _connHelper.IsConnectionAlive(testUrl) == ConnectionStatus.Online)
                            ? ConnectionStatus.Online
                            : ConnectionStatus.Offline);

            if (lastState != result) {
                CurrentStatus = result;
                StatusChanged.Raise(this, new EventArgs<ConnectionStatus>( result ));
            }
            // Clears the flag so that the next tick can start a check.
            Interlocked.Exchange(ref _isChecking, 0);
        }
    }
}
