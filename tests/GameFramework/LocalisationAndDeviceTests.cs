using System;
using Network.Tests;
using Questland;
using UnityEngine;
using Xunit;

namespace GameFramework.Tests
{
    /// <summary>
    /// Localisation, device and optimisation as the game joins them: the boot scene's game master,
    /// the stand-in server answering the static data check from GameFramework/data.
    /// </summary>
    public class LocalisationAndDeviceTests
    {
        [Fact]
        public void ATextTagIsShownInTheChosenLanguageAndAMissingOneFallsBackToItsTag()
        {
            var language = GameplaySettings.LanguageCode.Get();
            using (var session = new GameSession("GameFramework/data"))
            {
                try
                {
                    Lexicon.SetLanguage("de");
                    session.Send(new ClientCheckStaticDataRequest());

                    // The request asks in the chosen language; the answer's texts are the ones shown.
                    Assert.Equal("de", session.Server.Requests.Find(r => r.Path == "client/checkstaticdata/").Fields["lang"]);
                    Assert.Equal("Sprache wählen", Lexicon.GetByTextTag("T_SELECT_LANGUAGE"));
                    Assert.Equal("Willkommen, Aldra!", Lexicon.GetByTextTag("I_WELCOME_HERO", "Aldra"));

                    // A tag with no text shows the tag itself; so does a text whose placeholders
                    // don't fit the arguments.
                    Assert.Equal("I_NO_SUCH_TEXT", Lexicon.GetByTextTag("I_NO_SUCH_TEXT"));
                    Assert.Equal("I_BROKEN_FORMAT", Lexicon.GetByTextTag("I_BROKEN_FORMAT", 7));

                    // After a restart of the table the texts come back from the file the game saved.
                    GameMaster.World.Translation.Clean();
                    Assert.True(Translation.IsParsed);
                    Assert.Equal("Sprache wählen", Lexicon.GetByTextTag("T_SELECT_LANGUAGE"));
                }
                finally
                {
                    Lexicon.SetLanguage(language);
                }
            }
        }

        [Fact]
        public void GraphicsQualityComesFromTheDevicesMemoryAndBatterySavingLowersTheFrameRate()
        {
            using (var session = new GameSession("GameFramework/data"))
            {
                session.Send(new ClientCheckStaticDataRequest());

                // Under 2 GB of memory the device is a low one and asks for SD graphics.
                var memory = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
                var quality = memory > 0 && memory < 2L * 1024 * 1024 * 1024 ? GraphicsQuality.SD : GraphicsQuality.HD;
                Assert.Equal(ServerDictionary.GetGraphicsQualityName(quality) + "_android",
                    session.Server.Requests.FindLast(r => r.Path == "client/checkstaticdata/").Fields["graphics_quality"]);

                var optimization = GameMaster.Optimization;
                // A screen on its way in is never slowed down; the test waits for it to settle on
                // the empty screen, whose panel asks for low saving, with no popup (an earlier test's) open.
                GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
                PopupManager.Instance.CloseAllPopups();
                GameSession.WaitFor("the empty screen, no popup open", () => !GameMaster.Switcher.DuringTransition() && PopupManager.Instance.GetCurrentPopup() == null);
                try
                {
                    // The panel's low saving: half of the production 60 frames, and the low quality preset.
                    optimization.IsBatterySavingEnabled = true;
                    Assert.Equal(30, Application.targetFrameRate);
                    Assert.False(optimization.Current.Questbattle.UseHDPrefabs);
                    Assert.Equal(0.5f, optimization.Current.Questbattle.DrawDistanceMultiplier);
                    Assert.True(GameplaySettings.IsBatterySavingEnabled.Get());
                }
                finally
                {
                    optimization.IsBatterySavingEnabled = false;
                }
                Assert.Equal(60, Application.targetFrameRate);
                Assert.Same(QualityPreset.High, optimization.Current);
                Assert.False(GameplaySettings.IsBatterySavingEnabled.Get());
            }
        }
    }
}
