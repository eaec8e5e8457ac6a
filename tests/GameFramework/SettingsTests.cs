/*
 * Stores settings under a new name for each run, then builds a second store with the same name as
 * a restart would, so values are read back from the saved file. AfterLoad is set on the restarted
 * store before any value is read. It then runs once, on the first read, and can move an old
 * hash-set key to its newer list key. A value read as the wrong type falls back to the setting's
 * default.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Collections;
using Tornelia.Stone.Utils;
using Xunit;

namespace GameFramework.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreSetSavedAndReadBackAfterARestartWithDefaultsAndOldValuesConverted()
        {
            // A new name each run keeps files from earlier runs out of the test.
            var name = "framework_tests_" + Guid.NewGuid().ToString("N");
            var store = StoredSettings.Custom(name);
            // The frame rate setting keeps at least 10, as the game's own does.
            var fps = new Setting<int>(store, "gs_fps", 60) { BeforeSet = v => Math.Max(10, v) };
            var seen = new Setting<List<int>>(store, "gs_dialogs_v2");
            var oldSeen = new Setting<SerializableHashSet<int>>(store, "gs_dialogs");

            Assert.Equal(60, fps.Get());
            // BeforeSet clamps 5 up to 10, and 10 is what the restarted store reads back.
            fps.Set(5);
            oldSeen.Set(new SerializableHashSet<int> { 3, 7 });
            store.Store();

            // Reads the same name again, so the restarted store sees what Store wrote.
            var restarted = StoredSettings.Custom(name);
            var conversions = 0;
            var restartedOld = new Setting<SerializableHashSet<int>>(restarted, "gs_dialogs");
            var restartedSeen = new Setting<List<int>>(restarted, "gs_dialogs_v2");
            // conversions being 1 shows the load, and so AfterLoad, ran once on the first Get
            // below, not when the store or its settings were made.
            restarted.AfterLoad = () =>
            {
                conversions++;
                if (!restartedOld.Exists())
                    return;
                // The old set is copied and sorted, so the new key holds 3 and 7 in order whatever
                // order the set gave.
                var list = new List<int>(restartedOld.Get());
                list.Sort();
                restartedSeen.Set(list);
                restartedOld.Delete();
            };

            Assert.Equal(10, new Setting<int>(restarted, "gs_fps", 60).Get());
            Assert.Equal(new List<int> { 3, 7 }, restartedSeen.Get());
            Assert.False(restartedOld.Exists());
            Assert.Equal(1, conversions);
            // A list setting that was never set gives an empty list, not null.
            Assert.Empty(seen.Get());
        }

        [Fact]
        public void ASettingReadAsTheWrongTypeGivesItsDefault()
        {
            var store = StoredSettings.Custom("framework_tests_" + Guid.NewGuid().ToString("N"));
            new Setting<string>(store, "gs_last_hero_name").Set("Aria");

            // Reading a stored string as int gives the default 42, and the stored string is left
            // as it was.
            Assert.Equal(42, new Setting<int>(store, "gs_last_hero_name", 42).Get());
            Assert.Equal("Aria", new Setting<string>(store, "gs_last_hero_name").Get());
        }
    }
}
