/*
 * Checks event codes and their delivery. One test requires the constant codes of every nested
 * class of Events to be distinct, and each code in the three name tables to appear among them.
 * Another drives an EventManager whose handler subscribes, unsubscribes and fires from inside a
 * delivery. The last reloads the scene and checks that the destroyed overlay is dropped from the
 * global manager while its replacement still answers a localization change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galbetro.Components;
using Galbetro.Components.Managers;
using Galbetro.Components.UI;
using Galbetro.Helpers;
using Galbetro.Helpers.Pools;
using UnityEngine;
using Xunit;

namespace Galbetro.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Only const fields pass the IsLiteral filter, so static readonly fields are left out;
        /// each pair keeps the type name for the failure message.
        /// </summary>
        private static IEnumerable<(string name, int value)> Codes(Type type) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral).Select(f => (type.Name + "." + f.Name, (int)f.GetValue(null)));

        [Fact]
        public void EveryEventCodeIsDistinctAndEveryNameUsesOne()
        {
            var registry = typeof(Events).GetNestedTypes().SelectMany(Codes).ToList();
            // Equal counts before and after Distinct mean no two codes in Events share a value.
            Assert.Equal(registry.Count, registry.Select(c => c.value).Distinct().Count());
            var values = registry.Select(c => c.value).ToHashSet();
            foreach (var name in new[] { typeof(EventType), typeof(EventTypeId), typeof(Constants.EventTypes) }.SelectMany(Codes))
                Assert.True(values.Contains(name.value), name.name + " has no code in Events");
            Assert.Equal(EventTypeId.LevelStarted, EventType.LevelStarted);
            Assert.Equal(EventTypeId.BeforeRestart, EventType.BeforeRestart);
            Assert.NotEqual(EventType.LevelStarted, EventType.BeforeRestart);
        }

        [Fact]
        public void DeliveryKeepsOrderWhileHandlersSubscribeUnsubscribeAndFire()
        {
            var events = new EventManager();
            var log = new List<string>();
            var a = new Listener();
            var b = new Listener { Then = code => log.Add("b" + code) };
            var c = new Listener { Then = code => log.Add("c" + code) };
            events.Subscribe(a, new[] { 1, 2 });
            events.Subscribe(b, new[] { 1 });
            a.Then = code =>
            {
                log.Add("a" + code);
                if (code != 1) return;
                events.Unsubscribe(b);
                events.Subscribe(c, new[] { 1 });
                events.Fire(2);
            };
            // a was subscribed first, so it runs first: it removes b before b's turn and fires 2
            // from inside, which logs a1 then a2, and c, added during this delivery, does not hear
            // this 1.
            events.Fire(1);
            Assert.Equal(new[] { "a1", "a2" }, log);
            Assert.Empty(b.SubscribedEvents);
            log.Clear();
            events.Fire(1);
            // Here a subscribes c again while c is already listening, yet c1 shows only once,
            // after a's nested fire.
            Assert.Equal(new[] { "a1", "a2", "c1" }, log);
        }

        [Fact]
        public void DestroyedComponentsHearNothingAfterTheSceneReloads()
        {
            new Game().Ready();
            var old = PromptOverlay.Instance;
            Host.LoadScene(1);
            Assert.Empty(old.GlobalSubscribedEvents);
            EventManager.Global.Fire(Constants.EventTypes.LocalizationChanged);
            Assert.NotSame(old, PromptOverlay.Instance);
            Host.RunFrames(2);
            Assert.Equal("Sure", PromptOverlay.Instance.AcceptText.text);
        }
    }
}
