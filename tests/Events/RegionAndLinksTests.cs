/*
 * Covers two start-up helpers. Continent maps a letter or numeric region code to a continent.
 * UrlLaunchActionManager runs every registered handler whose pattern matches a launched link's
 * path. The link tests show that only the path is matched and that several handlers can fire in
 * the order they were registered. They also show that a throwing handler doesn't stop the rest,
 * and that a null link or pattern throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Questland;
using Xunit;

namespace Events.Tests
{
    public class RegionTests
    {
        // The region server is chosen from the continent of the device's country: letter codes in
        // any case, numeric region codes, the World code that counts as the Americas, and codes the
        // table does not know.
        [Theory]
        [InlineData("pl", ContinentType.Europe)]
        [InlineData("JP", ContinentType.Asia)]
        [InlineData("015", ContinentType.Africa)]
        [InlineData("001", ContinentType.Americas)]
        [InlineData("ZZ", ContinentType.Unknown)]
        [InlineData(" PL", ContinentType.Unknown)]
        public void CountryCodeGivesContinent(string code, ContinentType expected)
        {
            // The leading space makes " PL" unknown, so codes are not trimmed before lookup.
            Assert.Equal(expected, Continent.GetContinentBasedOnCountryCode(code));
        }
    }

    public class LaunchLinkTests
    {
        [Fact]
        public void LinkRunsEveryHandlerMatchingItsPath()
        {
            var links = new UrlLaunchActionManager();
            var opened = new List<string>();
            links.RegisterAction(new Regex("^/event/(\\d+)$"), (uri, match) => opened.Add("event " + match.Groups[1].Value));
            links.RegisterAction(new Regex("^/event/"), (uri, match) => opened.Add("events panel"));
            links.RegisterAction(new Regex("^/shop"), (uri, match) => opened.Add("shop"));

            // Matching sees only the path /event/42: the first two patterns match, but ^/shop does
            // not, even though the query says from=shop.
            links.Execute(new Uri("questland://game/event/42?from=shop"));

            Assert.Equal(new[] { "event 42", "events panel" }, opened);
        }

        [Fact]
        public void FailingHandlerLeavesTheOthersRunning()
        {
            var links = new UrlLaunchActionManager();
            var opened = new List<string>();
            links.RegisterAction(new Regex("^/quests"), (uri, match) => throw new InvalidOperationException("broken"));
            links.RegisterAction(new Regex("^/quests/(\\w+)"), (uri, match) => opened.Add(match.Groups[1].Value));
            // A Url set on the manager is what the no-argument Execute uses.
            links.Url = new Uri("questland://game/quests/daily");

            links.Execute();

            // The throwing handler was registered first, yet the second handler still ran.
            Assert.Equal(new[] { "daily" }, opened);
        }

        [Fact]
        public void LinkWithoutAddressIsRefused()
        {
            var links = new UrlLaunchActionManager();
            // With no Url set, Execute throws.
            Assert.Throws<ArgumentNullException>(() => links.Execute());
            Assert.Throws<ArgumentNullException>(() => links.RegisterAction(null, (uri, match) => { }));
        }
    }
}
