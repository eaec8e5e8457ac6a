/*
 * Shows the current clock time in a text label, refreshed on a fixed interval. A serialized
 * pattern is parsed once at start into two parts: the text inside square brackets becomes a
 * prefix, and the text inside curly braces becomes the DateTime format string. After that, each
 * refresh reads either UTC or local time, formats it with that string, puts the prefix in front
 * and writes the result to the label.
 */
using TMPro;
using UnityEngine;
using System.Text.RegularExpressions;
using System;

namespace Questland
{
    public class ChatClock : MonoBehaviour
    {
        [SerializeField, Tooltip("\" [Any text info]{Time/Date format}\" -> [UTC<space>]{dd/MM HH:mm}")] 
        private string _chatClockFormattingInfo = "[]{}";

        [SerializeField] private TMP_Text _currentTimeLabel;
        /// <summary>
        /// Added to Timer.Timestamp() to get the next refresh moment, so it is in the same unit
        /// that Timestamp returns.
        /// </summary>
        [SerializeField] private int _waitingTimeBeforeTimeUpdate = 1;
        [SerializeField] private DateTimeKind _dateTimeKind = DateTimeKind.Utc;

        private double _calculatedTimeToUpdate;
        private string _dateTimeFormat;
        private string _timezoneInfo;
        private string _resultFormattedTime;
        private DateTime _cachedDateTime;

        private void Start()
        {
            // Must run before DateTimeNowCache, which reads _timezoneInfo and _dateTimeFormat.
            SetDateTimeFormat();
            DateTimeNowCache();
            _calculatedTimeToUpdate = _waitingTimeBeforeTimeUpdate + Timer.Timestamp();
        }
        
        private void Update()
        {
            // The label only changes once the timestamp is past the scheduled moment, not on every
            // frame.
            if (Timer.Timestamp() <= _calculatedTimeToUpdate)
            {
                return;
            }

            DateTimeNowCache();
            _calculatedTimeToUpdate = _waitingTimeBeforeTimeUpdate + Timer.Timestamp();
        }

        private void DateTimeNowCache()
        {
            _cachedDateTime = _dateTimeKind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
            _resultFormattedTime = _timezoneInfo + _cachedDateTime.ToString(_dateTimeFormat);

            if (_currentTimeLabel != null)
            {
                _currentTimeLabel.text = _resultFormattedTime;
            }
            else
            {
                GLog.Warning($"Text label for ChatClock is missing!");
            }
        }

        private void SetDateTimeFormat()
        {
            // The pattern is greedy and needs at least one character, so it runs from the first
            // '{' to the last '}'. The default "[]{}" does not match, so the fallback format is
            // used and a warning is logged.
            var dateTimeFormat = Regex.Match(_chatClockFormattingInfo, @"\{.+\}", RegexOptions.IgnoreCase);
            if (dateTimeFormat.Success)
            {
                _dateTimeFormat = dateTimeFormat.Groups[0].Value.TrimStart('{').TrimEnd('}');
                if (_dateTimeKind == DateTimeKind.Utc)
                {
                    // Trim removes 'z' offset specifiers only at the start or end of the format.
                    // For example, "HH:mm zzz" becomes "HH:mm " with the trailing space kept.
                    _dateTimeFormat = _dateTimeFormat.Trim('z');
                }
            }
            else
            {
                GLog.Warning($"DateTime format is not set! Default format: dd/MM HH:mm");
                _dateTimeFormat = "dd/MM HH:mm";
            }

            // Unlike the format pattern, this one allows an empty match, so "[]" gives an empty
            // prefix without a warning. The fallback "UTC " is used only when there are no
            // brackets at all.
            var timezoneInfo = Regex.Match(_chatClockFormattingInfo, @"\[.*\]", RegexOptions.IgnoreCase);
            if (timezoneInfo.Success)
            {
                _timezoneInfo = timezoneInfo.Groups[0].Value.TrimStart('[').TrimEnd(']');
            }
            else
            {
                GLog.Warning($"Timezone text info is not set! Default text: UTC");
                _timezoneInfo = "UTC ";
            }
        }
    }
}
