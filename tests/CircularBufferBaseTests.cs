/*
 * Checks how CircularBufferBase gates its CollectionChanged notices: while suppressed they are
 * dropped, SendNotification still raises a Reset, and restoring raises a second Reset before
 * normal notices flow again.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using IpFuncLib.CircularBuffer;
using Xunit;

namespace Spectr.Tests
{
    public class CircularBufferBaseTests
    {
        private class Buffer : CircularBufferBase
        {
            /// <summary>
            /// Clear here only raises a Remove notice, so each call is exactly one observable
            /// event.
            /// </summary>
            public override void Clear() => OnCollectionChanged(NotifyCollectionChangedAction.Remove, 1, 0);
        }

        [Fact]
        public void NoticesPausedAreDroppedAndRestoreSendsOneReset()
        {
            var buffer = new Buffer();
            var actions = new List<NotifyCollectionChangedAction>();
            buffer.CollectionChanged += (_, e) => actions.Add(e.Action);

            buffer.SuppressNotifications();
            buffer.Clear();
            Assert.Empty(actions);
            buffer.SendNotification();
            Assert.Equal("Reset", string.Join(",", actions));

            // Restoring adds the second Reset seen in the final sequence; the Clear after it
            // arrives as Remove.
            buffer.RestoreNotifications();
            buffer.Clear();
            Assert.Equal("Reset,Reset,Remove", string.Join(",", actions));
        }
    }
}
