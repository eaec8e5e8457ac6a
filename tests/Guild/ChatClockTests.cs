using System;
using System.Reflection;
using Questland;
using TMPro;
using UnityEngine;
using Xunit;

namespace Guild.Tests
{
    [Collection("Engine frames")]
    public class ChatClockTests
    {
        /// <summary>
        /// The chat screen's clock as the scene holds it: a label and the clock component, its
        /// format set as in the inspector; the first frame starts it.
        /// </summary>
        private static string ClockText(string formattingInfo)
        {
            var clockObject = new GameObject("ChatClock");
            try
            {
                var label = clockObject.AddComponent<TextMeshProUGUI>();
                var clock = clockObject.AddComponent<ChatClock>();
                SetField(clock, "_chatClockFormattingInfo", formattingInfo);
                SetField(clock, "_currentTimeLabel", label);
                EngineLoop.RunFrame();
                return label.text;
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(clockObject);
            }
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        [Theory]
        // The text in brackets comes first, the date in braces after it.
        [InlineData("[Server: ]{dd/MM}", "Server: ")]
        // Without brackets the clock says it is UTC.
        [InlineData("{dd/MM}", "UTC ")]
        // A UTC clock drops offset letters at the ends of its format.
        [InlineData("[]{zdd/MMz}", "")]
        public void TheClockShowsTheUtcDateInItsFormatAfterItsPrefix(string formattingInfo, string prefix)
        {
            string text = ClockText(formattingInfo);

            Assert.Equal(prefix + DateTime.UtcNow.ToString("dd/MM"), text);
        }
    }
}
