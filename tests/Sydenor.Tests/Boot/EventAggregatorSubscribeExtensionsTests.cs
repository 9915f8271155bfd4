/*
 * Checks that SubscribeBeginOnUIThread only posts the subscription. A message published before
 * PlayerLoop.RunPosted runs the posted work is not received; a message published after it is.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Boot
{
    public class EventAggregatorSubscribeExtensionsTests
    {
        class Subscriber : IHandle<string>
        {
            public readonly List<string> Received = new List<string>();

            public void Handle(string message) => Received.Add(message);
        }

        [Fact]
        public void TheSubscriptionIsMadeWhenTheUIThreadRunsWhatWasPosted()
        {
            var aggregator = new EventAggregator();
            var subscriber = new Subscriber();

            aggregator.SubscribeBeginOnUIThread(subscriber);
            // Nothing is subscribed yet, so this message reaches no one.
            aggregator.PublishOnCurrentThread("before");
            PlayerLoop.RunPosted();
            aggregator.PublishOnCurrentThread("after");

            Assert.Equal(new[] { "after" }, subscriber.Received);
        }
    }
}
