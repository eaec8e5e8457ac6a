/*
 * Checks how Entity merges nested dictionaries and lists into a tree, and how Policies registered
 * under slash-separated paths such as "/data/hero" change that merge. The policies covered are
 * create and update callbacks, ignoring empty data, keying list items by a field, and removing
 * keys that are missing from a reply. Replies are built with the Dict and List helpers and passed
 * to Entity.Update twice, so the first merge can be compared with a later one. InterEntity is
 * tested against the shared static DataRoot.
 */
using System.Collections.Generic;
using DataEntity;
using Xunit;

namespace GameTests.Network
{
    // The data tree the server replies are merged into (the DataEntity namespace of part 004).
    public class DataEntityTests
    {
        /// <summary>
        /// Builds a dictionary from alternating key and value arguments. An odd count throws
        /// IndexOutOfRangeException at the last key.
        /// </summary>
        private static Dictionary<string, object> Dict(params object[] pairs)
        {
            var d = new Dictionary<string, object>();
            for (var i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
            return d;
        }

        private static List<object> List(params object[] items)
        {
            return new List<object>(items);
        }

        [Fact]
        public void ReplyIsMergedAndPoliciesRunOnCreateThenUpdate()
        {
            var policies = new Policies();
            var log = new List<string>();
            policies.Add("/data/hero", new Policy(
                new Policy.ExecuteOnCreate(() => log.Add("create")),
                new Policy.ExecuteOnUpdate(() => log.Add("update"))));
            var root = new Entity(policies);

            // The first update creates /data/hero and the second changes only its level. The log
            // therefore gets one create and then one update, and name, absent from the second
            // reply, is kept.
            root.Update(Dict("status", "ok", "data", Dict("hero", Dict("name", "Aldra", "level", 12L))));
            root.Update(Dict("data", Dict("hero", Dict("level", 13L))));

            Assert.Equal(new[] { "create", "update" }, log);
            Assert.Equal("Aldra", root.Get("data", "hero", "name").Value<string>());
            Assert.Equal(13, root.Get("data", "hero", "level").Value<int>());
        }

        [Fact]
        public void EmptyReplyLeavesDataWhenThePolicyDisablesIt()
        {
            var policies = new Policies();
            policies.Add("/data", new Policy(new Policy.DisableUpdateWithEmptyData()));
            var root = new Entity(policies);
            root.Update(Dict("data", Dict("gold", 5L)));

            // Because DisableUpdateWithEmptyData is set on /data, an empty dictionary there leaves
            // gold at 5.
            root.Update(Dict("data", Dict()));

            Assert.Equal(5, root.Get("data", "gold").Value<int>());
        }

        [Fact]
        public void ListKeyedByFieldMergesItemsAndIndexedListIsReplaced()
        {
            var policies = new Policies();
            policies.Add("/data/quests", new Policy(new Policy.ChildKeyInsteadOfIndex("id")));
            var root = new Entity(policies);
            root.Update(Dict("data", Dict(
                "quests", List(Dict("id", 7L, "done", 0L), Dict("id", 9L, "done", 0L)),
                "slots", List(1L, 2L, 3L))));

            // Quest items are matched by their "id" field, so 9 is updated in place and 7 is kept.
            // Slots has no policy, so its list is replaced by the new one, which has a single
            // item.
            root.Update(Dict("data", Dict(
                "quests", List(Dict("id", 9L, "done", 1L)),
                "slots", List(4L))));

            Assert.Equal(new List<object> { 7L, 9L }, root.Get("data", "quests").ChildrenKeys());
            // Children of quests are addressed by id (9) rather than by list index, and
            // Value<bool> reads the stored 1 as true.
            Assert.True(root.Get("data", "quests", 9, "done").Value<bool>());
            Assert.Equal(1, root.Get("data", "slots").ChildrenCount());
            Assert.Equal(4, root.Get("data", "slots", 0).Value<int>());
        }

        [Fact]
        public void MissingKeysAreRemovedAndInvalidatedWhenThePolicySaysSo()
        {
            var policies = new Policies();
            var invalidated = 0;
            policies.Add("/data/bonuses", new Policy(new Policy.RemoveChildrenWhenKeysAreDifferent()));
            policies.Add("/data/bonuses/attack", new Policy(new Policy.ExecuteOnInvalidate(() => invalidated++)));
            var root = new Entity(policies);
            root.Update(Dict("data", Dict("bonuses", Dict("attack", 1L, "magic", 2L))));
            var attack = root.Get("data", "bonuses", "attack");

            // Attack is missing from this reply. Under RemoveChildrenWhenKeysAreDifferent it is
            // removed, its invalidate callback runs once, and the reference taken before the
            // update reports IsValid false.
            root.Update(Dict("data", Dict("bonuses", Dict("magic", 3L))));

            Assert.Equal(1, invalidated);
            Assert.False(attack.IsValid);
            Assert.Null(root.Get("data", "bonuses", "attack"));
        }

        [Fact]
        public void InterEntitySeesDataThatArrivesLaterAndTurnsInvalidWhenRemoved()
        {
            var root = new Entity(new Policies());
            // InterEntity reads the static DataRoot, so the test swaps in its own root and puts
            // the game's root back at the end.
            var gamesRoot = InterEntity.DataRoot;
            InterEntity.DataRoot = root;
            // This InterEntity is created before its path exists, so it starts out invalid.
            var items = new InterEntity(false, InterEntity.ROOT, "items");
            Assert.False(items.IsValid);

            root.Update(Dict("data", Dict("items", Dict("a", Dict("lvl", "4"), "b", Dict("lvl", 2.0)))));
            // Children are read with their keys. Both lvl "4" as text and 2.0 as a double come out
            // as int, giving "a=4" and "b=2".
            var levels = items.GetMyChildrenWithKeys((e, key) => key + "=" + InterEntity.Value<int>(e, false, "lvl"));
            new InterEntity(items, false, "a").Remove();

            Assert.Equal(new List<string> { "a=4", "b=2" }, levels);
            Assert.Equal(1, items.ChildrenCount());
            // After Remove, reading a/lvl through the static Value gives the default 0.
            Assert.Equal(0, InterEntity.Value<int>(items, false, "a", "lvl"));
            InterEntity.DataRoot = gamesRoot;
        }

        [Fact]
        public void ValueConvertsEnumsAndGivesDefaultForUnconvertibleText()
        {
            var root = new Entity(new Policies());
            root.Update(Dict("kind", "update", "count", "many"));

            // The text "update" converts to EntityActionType.Update, while "many" cannot be read
            // as an int and gives 0 instead of throwing.
            Assert.Equal(EntityActionType.Update, root.Get("kind").Value<EntityActionType>());
            Assert.Equal(0, root.Get("count").Value<int>());
        }
    }
}
