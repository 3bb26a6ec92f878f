/*
 * Checks, through xUnit, the heater rules in the ConfigR library. It covers Bluetooth parameter
 * byte layouts read and written, day, week and schedule blocks, the limits and units on the
 * schedule-period and set-temperature view models, name validation, firmware update checks, the
 * AES handshake payloads and parsing of firmware package rows. Many layout checks build a
 * parameter from its properties and compare Value with a fixed byte array. They then assign bytes
 * to Value and read the properties back. Two fakes replace outside services: Navigation records
 * the last page name and its parameters, and ZipClient hands an in-memory zip to APIService. The
 * static App.TemperatureUnit is shared state, so each view-model check sets it before building its
 * page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Services;
using ConfigR.ViewModels;
using Microsoft.Identity.Client;
using MobileControls.Models;
using Newtonsoft.Json;
using Prism.Navigation;
using Xunit;

namespace ConfigR.Tests
{
    /// <summary>
    /// The rules under the jobs, called in ConfigR.dll directly: BLE byte layouts, schedules, temperature limits and
    /// units, names, firmware checks, the security handshake and firmware file rows.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Lets keys, vectors and expected bytes be written as hex text; Convert.FromHexString
        /// throws FormatException on odd-length or non-hex input.
        /// </summary>
        private static byte[] Hex(string hex) => Convert.FromHexString(hex);

        /// <summary>
        /// Builds a period from hours and minutes with seconds at zero; the temperature defaults to
        /// 20 so checks that only look at times need not pass one.
        /// </summary>
        private static Period P(int h1, int m1, int h2, int m2, short temp = 20) =>
            new Period { StartTime = new TimeSpan(h1, m1, 0), EndTime = new TimeSpan(h2, m2, 0), Temperature = temp };

        // ---- BLE parameter layouts (ble.md 2.3) ----

        /// <summary>Every parameter the default write path reads back must write exactly ParameterSize bytes.</summary>
        [Theory]
        [InlineData(typeof(HeatingModeParameter))] [InlineData(typeof(SetpointRangeParameter))] [InlineData(typeof(AwayModeParameter))]
        [InlineData(typeof(SpConfigParameter))] [InlineData(typeof(RunbackTimeParameter))] [InlineData(typeof(RunbackParameter))]
        [InlineData(typeof(ChargeTimesParameter))] [InlineData(typeof(SetbackParameter))] [InlineData(typeof(CurrentSetTemperatureParameter))]
        [InlineData(typeof(RunbackSetpointParameter))] [InlineData(typeof(FunctionRuleParameter))] [InlineData(typeof(PowerLoadingParameter))]
        [InlineData(typeof(TemperatureUnitParameter))] [InlineData(typeof(OpenWindowDetectionParameter))] [InlineData(typeof(PreEmptiveHeatingParameter))]
        [InlineData(typeof(AdvanceHeatingParameter))] [InlineData(typeof(SoundParameter))] [InlineData(typeof(RfCommsParameter))]
        [InlineData(typeof(SlaveDeviceParameter))] [InlineData(typeof(AdditionalChargeParameter))] [InlineData(typeof(SecurityParameter))]
        [InlineData(typeof(SetRtcParameter))] [InlineData(typeof(SwVersionParameter))]
        public void WrittenPayloadHasTheDeclaredSize(Type type)
        {
            // Activator.CreateInstance needs a public parameterless constructor on each listed
            // type, and the unset default instance is what gets measured.
            var parameter = (BluetoothParameter)Activator.CreateInstance(type);
            // Value builds the payload from the current properties, so any mismatch means the
            // heater would receive more or fewer bytes than the class declares.
            Assert.Equal(parameter.ParameterSize, parameter.Value.Length);
        }

        /// <summary>Fixed layouts from the heater protocol, written and read back through the same class.</summary>
        [Fact]
        public void FixedLayoutsWriteAndReadBack()
        {
            // The expected array below puts the mode, timer mode, temperature setting and duration
            // in the first four bytes, then the temperature 23 and a trailing zero.
            var mode = new HeatingModeParameter { Mode = EHeatingModeParamMode.Boost, TimerMode = EHeatingModeParamTimerMode.UserTimer, TemperatureSetting = EHeatingModeParamTemp.High, Duration = EHeatingModeParamDuration.TwoHours, Temperature = 23 };
            Assert.Equal(new byte[] { 5, 3, 3, 3, 23, 0 }, mode.Value);
            // Assigning Value parses the bytes back into properties; only mode, duration and
            // temperature are compared.
            var modeBack = new HeatingModeParameter { Value = new byte[] { 5, 3, 3, 3, 23, 0 } };
            Assert.Equal((EHeatingModeParamMode.Boost, EHeatingModeParamDuration.TwoHours, (short)23), (modeBack.Mode, modeBack.Duration, modeBack.Temperature));

            // Min and Max each take two bytes, the value first and a zero after it.
            Assert.Equal(new byte[] { 7, 0, 30, 0 }, new SetpointRangeParameter { Min = 7, Max = 30 }.Value);
            var range = new SetpointRangeParameter { Value = new byte[] { 5, 0, 28, 0 } };
            Assert.Equal((5, 28), (range.Min, range.Max));

            // Power loading: two little-endian 16-bit watt values (0x05DC = 1500).
            Assert.Equal(new byte[] { 0xDC, 0x05, 0xF4, 0x01, 0, 0, 0, 0 }, new PowerLoadingParameter { Element1Power = 1500, Element2Power = 500 }.Value);
            // Reading back, 0x05DC is 1500 and 0x01F4 is 500 watts; TotalPowerInKwh is their sum
            // in kilowatts, (1500 + 500) / 1000 = 2.0.
            var power = new PowerLoadingParameter { Value = new byte[] { 0xDC, 0x05, 0xF4, 0x01, 0, 0, 0, 0 } };
            Assert.Equal((1500, 500, 2.0), (power.Element1Power, power.Element2Power, power.TotalPowerInKwh));

            // Function rules: bit 0 boost temperature, bit 1 boost duration; bit 0 of byte 1 advance.
            Assert.Equal(new byte[] { 2, 1, 0 }, new FunctionRuleParameter { BoostDurationAdjustable = true, AdvanceAdjustable = true }.Value);
            // Byte 0 equal to 1 sets only bit 0, so only BoostTemperatureAdjustable reads true.
            var rules = new FunctionRuleParameter { Value = new byte[] { 1, 0, 0 } };
            Assert.Equal((true, false, false), (rules.BoostTemperatureAdjustable, rules.BoostDurationAdjustable, rules.AdvanceAdjustable));

            // Runback time: read as a little-endian uint16 of minutes; written as [minutes, 0].
            Assert.Equal(300, new RunbackTimeParameter { Value = new byte[] { 0x2C, 0x01 } }.Mins);
            Assert.Equal(new byte[] { 240, 0 }, new RunbackTimeParameter { Mins = 240 }.Value);

            // The active flag is followed by the temperature, one byte each.
            Assert.Equal(new byte[] { 1, 18 }, new SetbackParameter { IsActive = true, Temperature = 18 }.Value);
            Assert.Equal(new byte[] { 1 }, new TemperatureUnitParameter { TemperatureUnit = ETemperatureUnit.Fahrenheit }.Value);
            Assert.Equal(new byte[] { 1, 5, 7 }, new SwVersionParameter { ComponentId = 1, UiMain = 5, UiSub = 7 }.Value);
            // UIVersion joins UiMain and UiSub with a dot; the component id byte plays no part in
            // the text.
            Assert.Equal("5.7", new SwVersionParameter { Value = new byte[] { 1, 5, 7 } }.UIVersion);

            // A read of the wrong length is ignored, the old values stay.
            range.Value = new byte[] { 9, 0, 9 };
            // Min and Max still hold 5 and 28 from the earlier read, because the three-byte array
            // does not match the four-byte size.
            Assert.Equal((5, 28), (range.Min, range.Max));
        }

        /// <summary>Only Frost mode leaves the timer-mode byte out of the read-back comparison.</summary>
        [Theory]
        [InlineData(EHeatingModeParamMode.Frost, new[] { 1 })]
        [InlineData(EHeatingModeParamMode.Manual, new int[0])]
        [InlineData(EHeatingModeParamMode.Boost, new int[0])]
        public void HeatingModeIgnoresTimerByteOnlyInFrost(EHeatingModeParamMode mode, int[] ignored)
        {
            // SanityCheckIgnoreIndexes gives the byte positions skipped when a written value is
            // compared with what the heater reports; in Frost it returns position 1, the
            // timer-mode byte, and in Manual and Boost it returns none.
            Assert.Equal(ignored, new HeatingModeParameter { Mode = mode }.SanityCheckIgnoreIndexes());
        }

        /// <summary>Temperature offset: one byte in tenths, negatives as 256 - x (so -0.5 is 251).</summary>
        [Theory]
        [InlineData(0.0, 0)] [InlineData(0.5, 5)] [InlineData(2.0, 20)] [InlineData(-0.5, 251)] [InlineData(-2.0, 236)] [InlineData(-0.1, 255)]
        public void OffsetIsSignedTenths(double offset, byte wire)
        {
            // Worked cases: 0.5 becomes 5 tenths; -0.5 becomes 256 - 5 = 251; -0.1 becomes 256 - 1
            // = 255; -2.0 becomes 256 - 20 = 236.
            Assert.Equal(new[] { wire }, new SpConfigParameter { Offset = offset }.Value);
            // The round trip is compared to three decimals because a double built from tenths need
            // not equal the input exactly.
            Assert.Equal(offset, new SpConfigParameter { Value = new[] { wire } }.Offset, 3);
        }

        /// <summary>Away mode: [active, yy, MM, dd, minute, hour, temp, 0], minute before hour on the wire.</summary>
        [Fact]
        public void AwayDateHasMinuteBeforeHour()
        {
            var away = new AwayModeParameter { IsActive = true, AwayUntilDate = new DateTime(2027, 3, 14, 18, 45, 0), Temperature = 12 };
            // The year goes out as its last two digits (27), then month 3, day 14, minute 45
            // before hour 18, temperature 12 and a zero.
            Assert.Equal(new byte[] { 1, 27, 3, 14, 45, 18, 12, 0 }, away.Value);
            var back = new AwayModeParameter { Value = new byte[] { 1, 27, 3, 14, 45, 18, 12, 0 } };
            // Reading rebuilds the full DateTime, so 27 must come back as 2027 and the minute and
            // hour bytes must be swapped back into place.
            Assert.Equal((true, new DateTime(2027, 3, 14, 18, 45, 0), (short)12), (back.IsActive, back.AwayUntilDate, back.Temperature));
        }

        /// <summary>Storage heaters send runback durations as their own codes; other heaters the enum value.</summary>
        [Theory]
        [InlineData(ERunbackParamTime.ThirtyMins, 103)] [InlineData(ERunbackParamTime.SixtyMins, 106)] [InlineData(ERunbackParamTime.OneTwentyMins, 112)]
        [InlineData(ERunbackParamTime.OneEightyMins, 120)] [InlineData(ERunbackParamTime.TwoFortyMins, 124)]
        public void RunbackDurationCodes(ERunbackParamTime duration, byte storageCode)
        {
            // With the storage flag set, each duration maps to its own code, for example
            // ThirtyMins to 103, and GetEnumForByte must map that code back.
            Assert.Equal(storageCode, new RunbackParameter().GetBytesFromEnum(duration, true));
            Assert.Equal(duration, RunbackParameter.GetEnumForByte(storageCode, true));
            // Without the flag, the byte is just the enum's numeric value in both directions.
            Assert.Equal((byte)duration, new RunbackParameter().GetBytesFromEnum(duration, false));
            Assert.Equal(duration, RunbackParameter.GetEnumForByte((byte)duration, false));
        }

        /// <summary>Wall-controller link record: index, GDID, passkey LE, keys, name zero-padded to 31 (74 bytes).</summary>
        [Fact]
        public void SlaveInfoLayout()
        {
            // Distinct key bytes, 1 to 16 and 101 to 116, make a swapped or shifted key show up in
            // the comparisons below.
            var enc = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var auth = Enumerable.Range(101, 16).Select(i => (byte)i).ToArray();
            var value = new SlaveInfoParameter { Index = 1, Gdid = "A1B2C3D4E5F6", Passkey = "123456", EncKey = enc, AuthKey = auth, BleIdentifier = "WC0042" }.Value;
            // Worked size: 1 index + 6 GDID + 4 passkey + 16 encryption key + 16 auth key + 31
            // name = 74.
            Assert.Equal(74, value.Length);
            // The GDID hex text becomes six raw bytes, and the passkey 123456 = 0x0001E240 goes
            // out little-endian as 0x40, 0xE2, 0x01, 0x00.
            Assert.Equal(new byte[] { 1, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x40, 0xE2, 0x01, 0x00 }, value.Take(11));
            // Bytes 11 to 42 hold the encryption key first and the auth key after it.
            Assert.Equal(enc.Concat(auth), value.Skip(11).Take(32));
            // The name is ASCII and padded with zeros: 6 characters + 25 zeros = 31 bytes.
            Assert.Equal(Encoding.ASCII.GetBytes("WC0042").Concat(new byte[25]), value.Skip(43));
        }

        /// <summary>Profiles travel as JSON; each parameter must come back as its own class with its bytes.</summary>
        [Fact]
        public void ProfileParametersSurviveJson()
        {
            // The list is typed as the base class, so the JSON must carry enough to rebuild each
            // derived class.
            var list = new List<BluetoothParameter>
            {
                new HeatingModeParameter { Mode = EHeatingModeParamMode.Eco, Temperature = 19 },
                new SetpointRangeParameter { Min = 8, Max = 26 },
                new SpConfigParameter { Offset = -1.5 },
                new ChargeTimesParameter { Periods = new List<Period> { P(1, 0, 7, 30) } },
            };
            // No serializer settings are passed, so the round trip depends on the parameter
            // classes alone to bring back each derived type.
            var back = JsonConvert.DeserializeObject<List<BluetoothParameter>>(JsonConvert.SerializeObject(list));
            // Types are compared in order first, then the payloads, so a match means every
            // property that feeds Value survived.
            Assert.Equal(list.Select(p => p.GetType()), back.Select(p => p.GetType()));
            Assert.Equal(list.Select(p => p.Value), back.Select(p => p.Value));
        }

        // ---- Times and schedules (ble.md 2.5) ----

        /// <summary>Charge times: 4 slots, spare slots repeat the last end and are dropped on read, as are empty ones.</summary>
        [Fact]
        public void ChargeTimesFillAndDropSpareSlots()
        {
            // Two periods go into four slots of four bytes each; slot 1 ends at bytes 6-7.
            var bytes = new ChargeTimesParameter { Periods = new List<Period> { P(0, 30, 7, 0), P(13, 0, 16, 15) } }.Value;
            Assert.Equal(16, bytes.Length);
            // Spare slot 2 gets the last end time as both its start and its end, so it describes a
            // zero-length period.
            Assert.Equal(bytes.Skip(6).Take(2), bytes.Skip(8).Take(2));
            Assert.Equal(bytes.Skip(6).Take(2), bytes.Skip(10).Take(2));
            // On read the spare slots are dropped, so only the two real periods come back, in
            // written order.
            var back = new ChargeTimesParameter { Value = bytes }.Periods;
            Assert.Equal(new[] { (new TimeSpan(0, 30, 0), new TimeSpan(7, 0, 0)), (new TimeSpan(13, 0, 0), new TimeSpan(16, 15, 0)) },
                back.Select(p => (p.StartTime, p.EndTime)));
            // A default parameter writes 16 zero bytes, as the next check asserts, and zeros read
            // back as empty slots and so as no periods.
            Assert.Empty(new ChargeTimesParameter { Value = new ChargeTimesParameter().Value }.Periods);
            Assert.Equal(new byte[16], new ChargeTimesParameter().Value);
        }

        /// <summary>One day: [0, mode, day, 4 x (start, end, temp, 0), 0, 0, 0, 0]; fillers end-to-end at 21 degrees.</summary>
        [Fact]
        public void DayBlockLayout()
        {
            // The periods are given out of order, but the write sorts them by start: the 06:00
            // period at 19 degrees lands in slot 0.
            var day = new DayData(EHeatingModeParamTimerMode.HomeAllDay, EDayOfWeek.Thursday) { Periods = new List<Period> { P(17, 0, 22, 0, 21), P(6, 0, 8, 30, 19) } };
            var b = day.GetBytesFromObject();
            Assert.Equal(31, b.Length);
            // The header is a zero, then mode 2 for HomeAllDay, then day 3 for Thursday.
            Assert.Equal(new byte[] { 0, 2, 3 }, b.Take(3));
            // Each six-byte slot starts at 3 + 6i, so its temperature sits at offsets 7, 13, 19
            // and 25 with a zero after; fillers carry 21.
            Assert.Equal(new byte[] { 19, 0, 21, 0, 21, 0, 21, 0 }, new[] { b[7], b[8], b[13], b[14], b[19], b[20], b[25], b[26] });
            // Bytes 11-12 are slot 1's end and bytes 15-16 are slot 2's start, so the first filler
            // begins where the last real period ends.
            Assert.Equal(b.Skip(11).Take(2), b.Skip(15).Take(2));
            // 3 header bytes + 4 x 6 slot bytes = 27, then four zero bytes make 31.
            Assert.Equal(new byte[4], b.Skip(27));

            var empty = new DayData(EHeatingModeParamTimerMode.UserTimer, EDayOfWeek.Sunday).GetBytesFromObject();
            // With no periods, every slot becomes [0, 0, 0, 0, 21, 0] after the header for
            // UserTimer (3) and Sunday (6).
            Assert.Equal(new byte[] { 0, 3, 6 }.Concat(Enumerable.Repeat(new byte[] { 0, 0, 0, 0, 21, 0 }, 4).SelectMany(x => x)).Concat(new byte[4]), empty);
        }

        /// <summary>Reading a day drops fillers, sorts by start; more than four periods cannot be stored.</summary>
        [Fact]
        public void DayBlockReadSortsAndDropsFillers()
        {
            var b = new DayData(EHeatingModeParamTimerMode.UserTimer, EDayOfWeek.Monday) { Periods = new List<Period> { P(6, 0, 8, 0, 20), P(17, 0, 22, 0, 22) } }.GetBytesFromObject();
            // The input is rebuilt from the header, slot 1 (bytes 9-14), slot 0 (bytes 3-8) and
            // the rest, so it arrives unsorted.
            var swapped = b.Take(3).Concat(b.Skip(9).Take(6)).Concat(b.Skip(3).Take(6)).Concat(b.Skip(15)).ToArray();
            var day = new DayData(EHeatingModeParamTimerMode.UserTimer, EDayOfWeek.Monday);
            day.SetObjectFromBytes(swapped);
            // FormattedTime renders the period as "HH:mm - HH:mm", and the read has put the
            // periods back in start order.
            Assert.Equal(new[] { ("06:00 - 08:00", (short)20), ("17:00 - 22:00", (short)22) }, day.Periods.Select(p => (p.FormattedTime, p.Temperature)));

            // Five periods are given; the write sorts them by start and keeps four, so the 20:00
            // one is lost and 1, 3, 5 and 7 remain.
            var five = new DayData(EHeatingModeParamTimerMode.UserTimer, EDayOfWeek.Monday) { Periods = new List<Period> { P(20, 0, 21, 0), P(1, 0, 2, 0), P(3, 0, 4, 0), P(5, 0, 6, 0), P(7, 0, 8, 0) } };
            day.SetObjectFromBytes(five.GetBytesFromObject());
            Assert.Equal(new[] { 1, 3, 5, 7 }, day.Periods.Select(p => p.StartTime.Hours));
        }

        /// <summary>A timer mode is 7 day blocks Monday..Sunday; the schedule characteristic is out, home, user, routed by byte 1.</summary>
        [Fact]
        public void WeekAndScheduleBlocksRouteByModeAndDay()
        {
            // The constructor creates seven day blocks indexed from Monday, so index 1 is Tuesday.
            var week = new TimerModeDetails(EHeatingModeParamTimerMode.OutAllDay);
            week.DayData[1].Periods = new List<Period> { P(7, 0, 9, 0, 18) };
            var bytes = week.GetBytesFromObject();
            // 7 days x 31 bytes = 217.
            Assert.Equal(217, bytes.Length);
            // Byte 2 of each 31-byte block is its day number, 0 for Monday through 6 for Sunday.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => (byte)i), Enumerable.Range(0, 7).Select(i => bytes[i * 31 + 2]));

            var schedule = new ScheduleAndSetTemperatureParameter { OutAllDayTimer = week };
            var all = schedule.Value;
            // The out, home and user timers give 3 x 217 = 651 bytes.
            Assert.Equal(651, all.Length);
            // Byte 1 of each block is its timer mode: 1 for out, 2 for home and 3 for user, at
            // offsets 1, 218 and 435.
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { all[1], all[218], all[435] });

            // Blocks in another order still land in their own timer.
            var reordered = all.Skip(434).Concat(all.Take(434)).ToArray();
            // The parser routes each block by its mode and day bytes, not its position, so
            // Tuesday's period still lands in the out timer.
            var back = new ScheduleAndSetTemperatureParameter { Value = reordered };
            Assert.Equal("07:00 - 09:00", back.OutAllDayTimer.DayData[1].Periods.Single().FormattedTime);
            Assert.Empty(back.HomeAllDayTimer.DayData[1].Periods);
            Assert.Empty(back.OutAllDayTimer.DayData[0].Periods);
        }

        /// <summary>Current period is today's (Monday-based); the next comes from tomorrow (Tomorrow) or later (Other).</summary>
        [Theory]
        [InlineData(1, ETodayTomorrowOther.Tomorrow)]
        [InlineData(3, ETodayTomorrowOther.Other)]
        public void CurrentAndNextPeriodFollowTheWeek(int daysAhead, ETodayTomorrowOther expected)
        {
            // DateTime's day names are parsed into EDayOfWeek, whose values index DayData from
            // Monday; the result follows the clock when the check runs.
            var today = Enum.Parse<EDayOfWeek>(DateTime.Now.DayOfWeek.ToString());
            var later = Enum.Parse<EDayOfWeek>(DateTime.Now.AddDays(daysAhead).DayOfWeek.ToString());
            var week = new TimerModeDetails(EHeatingModeParamTimerMode.UserTimer);
            week.DayData[(int)today].Periods = new List<Period> { P(0, 0, 0, 0, 19) };
            // The period runs from midnight to 24 hours, so it is current at whatever time the
            // check runs.
            week.DayData[(int)today].Periods[0].EndTime = TimeSpan.FromHours(24);
            // Only today and the later day have periods, so the next period has to come from the
            // later day.
            week.DayData[(int)later].Periods = new List<Period> { P(6, 0, 7, 0, 23) };

            Assert.Equal((today, ETodayTomorrowOther.Today, (short)19), (week.CurrentPeriod.DayOfWeek, week.CurrentPeriod.TodayTomorrowOther, week.CurrentPeriod.Period.Temperature));
            // One day ahead is reported as Tomorrow and three days ahead as Other.
            Assert.Equal((later, expected, (short)23), (week.NextPeriod.DayOfWeek, week.NextPeriod.TodayTomorrowOther, week.NextPeriod.Period.Temperature));
        }

        // ---- Schedule period page: order, overlap, limits, units ----

        private class Navigation : INavigationService
        {
            /// <summary>
            /// Holds the last page name and parameters passed in; each navigation overwrites them.
            /// </summary>
            public string Name;
            public INavigationParameters Parameters;
            public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);
            public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) { Name = name; Parameters = parameters; return Task.FromResult<INavigationResult>(new NavigationResult()); }
            public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);
            /// <summary>
            /// Going back is recorded under the name "back", which tells a saved result apart from
            /// an error dialog.
            /// </summary>
            public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => NavigateAsync("back", parameters);
        }

        /// <summary>
        /// Sets the shared unit before building the page, then passes limits 7 to 30, a range check
        /// only when a range is given, and the other periods for overlap checks.
        /// </summary>
        private static (AddEditSchedulePeriodPageViewModel, Navigation) PeriodPage(ETemperatureUnit unit, Period period, SetpointRangeParameter range = null, params Period[] others)
        {
            App.TemperatureUnit = unit;
            var navigation = new Navigation();
            var vm = new AddEditSchedulePeriodPageViewModel(navigation, new DialogMessages());
            vm.Initialize(new NavigationParameters
            {
                { "checkForMinMax", range != null }, { "setpointRangeParameter", range }, { "min", 7 }, { "max", 30 },
                { "selectedSchedulePeriod", period }, { "existingTimesInSchedule", others.ToList() }
            });
            return (vm, navigation);
        }

        /// <summary>Save refuses reversed, empty and overlapping periods; touching periods are allowed.</summary>
        [Theory]
        [InlineData(10, 0, 8, 0, "EndTimeCannotBeBeforeStartTime")]
        [InlineData(8, 0, 8, 0, "StandAndEndTimesCannotBeEqual")]
        [InlineData(9, 30, 11, 0, "PeriodAlreadyExistsForSelectedTimeRange")]
        [InlineData(11, 0, 13, 0, "PeriodAlreadyExistsForSelectedTimeRange")]
        [InlineData(8, 0, 10, 0, null)]
        [InlineData(14, 0, 15, 0, null)]
        public void PeriodSaveChecksOrderAndOverlap(int h1, int m1, int h2, int m2, string error)
        {
            // The existing periods are 10:00-12:00 and 06:00-07:00; 08:00-10:00 only touches the
            // first, so it passes, while 09:30-11:00 and 11:00-13:00 overlap it.
            var (vm, navigation) = PeriodPage(ETemperatureUnit.Celsius, P(h1, m1, h2, m2, 21), null, P(10, 0, 12, 0), P(6, 0, 7, 0));
            vm.SaveCommand.Execute(null);
            if (error == null)
            {
                Assert.Equal("back", navigation.Name);
                // A successful save goes back with the chosen times and temperature under this
                // key.
                var result = navigation.Parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");
                Assert.Equal((new TimeSpan(h1, m1, 0), new TimeSpan(h2, m2, 0), 21), (result.SelectedStartTime, result.SelectedEndTime, result.SelectedTemperature));
            }
            else
            {
                Assert.Equal("CommonDialog", navigation.Name);
                // The expected message is found by reflection from the case's error name, so
                // DialogMessages must expose a public field with exactly that name.
                var expected = ((DialogMessage)typeof(DialogMessages).GetField(error).GetValue(new DialogMessages())).Detail;
                Assert.False(string.IsNullOrEmpty(expected));
                Assert.Equal(expected, navigation.Parameters.GetValue<CommonDialogConfig>("commonDialogConfig").Message);
            }
        }

        /// <summary>The heater's set-point range narrows the page's limits and clamps the period's temperature.</summary>
        [Theory]
        [InlineData(28, 10, 25, 25)]
        [InlineData(5, 10, 25, 10)]
        [InlineData(5, 5, 35, 7)]
        [InlineData(18, 5, 35, 18)]
        public void SetpointRangeLimitsThePeriod(short stored, short rangeMin, short rangeMax, double shown)
        {
            var (vm, _) = PeriodPage(ETemperatureUnit.Celsius, P(6, 0, 7, 0, stored), new SetpointRangeParameter { Min = rangeMin, Max = rangeMax });
            // Worked cases: range 10-25 narrows 7-30 to 10-25 and clamps 28 to 25; range 5-35
            // leaves 7-30, so 5 becomes 7 and 18 stays.
            Assert.Equal((Math.Max(7, (int)rangeMin), Math.Min(30, (int)rangeMax), shown), (vm.Min, vm.Max, vm.Value));
        }

        /// <summary>In Fahrenheit the page shows F (C x 9/5 + 32) and takes F entries back as Celsius, limits included.</summary>
        [Fact]
        public void FahrenheitIsShownAndEnteredAsTheAppApplies()
        {
            var (vm, _) = PeriodPage(ETemperatureUnit.Fahrenheit, P(6, 0, 7, 0, 21));
            // 21 C x 9/5 + 32 = 69.8 F, and the limits 7 and 30 become 44.6 and 86;
            // Convert.ToString keeps the expected text in the current culture.
            Assert.Equal((69.8, Convert.ToString(44.6), "86"), (vm.DisplayValue, vm.MinText, vm.MaxText));
            // 71.6 F converts as (71.6 - 32) x 5/9 = 22 C, which is inside the limits, so no error
            // is raised.
            vm.CompareValuesEntry(71.6);
            Assert.Equal((22.0, 71.6, false), (vm.Value, vm.DisplayValue, vm.IsError));
            // 95 F is 35 C, above the 30 limit, so the value is pulled back to 30 and the error
            // flag is set.
            vm.CompareValuesEntry(95);
            Assert.Equal((30.0, true), (vm.Value, vm.IsError));

            var (celsius, _) = PeriodPage(ETemperatureUnit.Celsius, P(6, 0, 7, 0, 21));
            Assert.Equal((21.0, "7", "30"), (celsius.DisplayValue, celsius.MinText, celsius.MaxText));
            // 5 is below the lower limit of 7, so it is raised to 7 with the error flag set.
            celsius.CompareValuesEntry(5);
            Assert.Equal((7.0, true), (celsius.Value, celsius.IsError));
        }

        /// <summary>Set temperature page: range clamps the bounds, then the value; entries outside are pulled back.</summary>
        [Theory]
        [InlineData(3, 40, 30, 5, 28, 28)]
        [InlineData(3, 40, 2, 5, 28, 5)]
        [InlineData(6, 20, 22, 5, 28, 20)]
        public void SetTemperatureLimits(double min, double max, double value, short rangeMin, short rangeMax, double expected)
        {
            // The static unit may still be Fahrenheit from another check, so Celsius is set first.
            App.TemperatureUnit = ETemperatureUnit.Celsius;
            var vm = new SetTemperaturePageViewModel(new Navigation());
            vm.Initialize(new NavigationParameters { { "checkForMinMax", true }, { "setpointRangeParameter", new SetpointRangeParameter { Min = rangeMin, Max = rangeMax } }, { "min", min }, { "max", max }, { "value", value } });
            // Worked cases: page 3-40 with range 5-28 gives 5-28, so 30 becomes 28 and 2 becomes
            // 5; page 6-20 keeps 6-20, so 22 becomes 20.
            Assert.Equal((Math.Max(min, rangeMin), Math.Min(max, rangeMax), expected), (vm.Min, vm.Max, vm.Value));
            // An entry 3 above the maximum is pulled back to the maximum and raises the error
            // flag.
            vm.CompareValuesEntry(vm.Max + 3);
            Assert.Equal((vm.Max, true), (vm.Value, vm.IsError));
        }

        // ---- Names ----

        /// <summary>Profile, product and user names are required: empty or blank fails, any text passes.</summary>
        [Theory]
        [InlineData(null, false)] [InlineData("", false)] [InlineData("   ", false)] [InlineData("Kitchen", true)]
        public void NamesAreRequired(string name, bool valid)
        {
            // ValidateProperty checks by property name; whitespace-only text fails just as null
            // and empty do.
            Assert.Equal(valid, new ToolkitProfile { Name = name }.ValidateProperty(nameof(ToolkitProfile.Name)));
            Assert.Equal(valid, new Appliance { FriendlyName = name }.ValidateProperty(nameof(Appliance.FriendlyName)));
            Assert.Equal(valid, new User { FirstName = name }.ValidateProperty(nameof(User.FirstName)));
            Assert.Equal(valid, new VerifyApplianceRequest { ApplianceId = name }.ValidateProperty(nameof(VerifyApplianceRequest.ApplianceId)));
        }

        // ---- Firmware checks ----

        /// <summary>An update is offered when major or minor differ; the bootloader name swaps the type's prefix for BL.</summary>
        [Theory]
        [InlineData("PLXE", "AL1234", "BL1234", "1.2", "1.3", true)]
        [InlineData("PLXE", "AL1234", "BL1234", "1.2", "1.2.5", false)]
        [InlineData("Wall Controller", "WC0042", "BL0042", "3", "2.0", true)]
        [InlineData("Storage Heater", "SH0007", "SH0007", "4.1", "4.1", false)]
        public void FirmwareUpdateAndBootloaderName(string type, string bleName, string otaName, string version, string latest, bool update)
        {
            var appliance = new Appliance { ApplianceType = type, BleIdentifier = bleName, FirmwareVersion = version, LatestBluetoothFirmware = new ToolkitBluetoothFirmware { Version = latest } };
            // Worked cases: 1.2 against 1.3 differs in minor, so an update is offered; 1.2 against
            // 1.2.5 differs only past minor, so none is offered; 3 against 2.0 differs in major.
            // AL and WC prefixes become BL, while the storage heater name is unchanged.
            Assert.Equal((otaName, update), (appliance.FirmwareDetails.GetOTABleIdentifier(), appliance.FirmwareDetails.HasNewFirmware));
        }

        // ---- Security handshake (ble.md 2.4) ----

        /// <summary>
        /// The authorise payload is AES-128-CBC(enc key, IV, random + auth key), checked against NIST SP 800-38A F.2.1;
        /// the IV write carries random + IV; a wrong key gives another answer.
        /// </summary>
        [Fact]
        public void SecurityHandshakePayloads()
        {
            // A fixed key, IV, random block and auth key give one fixed expected answer.
            var key = Hex("2B7E151628AED2A6ABF7158809CF4F3C");
            var iv = Hex("000102030405060708090A0B0C0D0E0F");
            var random = Hex("6BC1BEE22E409F96E93D7E117393172A");
            var auth = Hex("AE2D8A571E03AC9C9EB76FAC45AF8E51");
            var aes = new AESService();

            // Random + auth key is 32 bytes, two AES blocks, and the expected answer is also 32
            // bytes, so no padding block is added.
            var answer = aes.GetEncryptedBytes(random, auth, key, iv);
            Assert.Equal(Hex("7649ABAC8119B246CEE98E9B12E9197D5086CB9B507219EE95DB113A917678B2"), answer);
            // The IV write is not encrypted; it is just the random bytes followed by the IV.
            Assert.Equal(random.Concat(iv), aes.GetBytes(random, iv));

            var wrongKey = (byte[])key.Clone();
            // Flipping one bit of the last key byte must change the answer, as must one bit of the
            // auth key below.
            wrongKey[15] ^= 1;
            Assert.NotEqual(answer, aes.GetEncryptedBytes(random, auth, wrongKey, iv));
            Assert.NotEqual(answer, aes.GetEncryptedBytes(random, Hex("AE2D8A571E03AC9C9EB76FAC45AF8E50"), key, iv));

            // Each step goes out as [status, 32 bytes] on 0x1033; only a 33-byte read sets the status.
            var security = new SecurityParameter { Status = ESecurityStatus.Authorize, RandomCharacters = answer };
            // Authorize is written as status 4, then the 32-byte answer, giving 33 bytes.
            Assert.Equal(new byte[] { 4 }.Concat(answer), security.Value);
            // A 33-byte read with status byte 2 sets the status to Authorized.
            security.Value = new byte[] { 2 }.Concat(new byte[32]).ToArray();
            Assert.Equal(ESecurityStatus.Authorized, security.Status);
            // A one-byte read is ignored, so the status stays Authorized.
            security.Value = new byte[] { 1 };
            Assert.Equal(ESecurityStatus.Authorized, security.Status);
        }

        // ---- Firmware file rows (.cyacd) ----

        private class ZipClient : IClient
        {
            public byte[] Zip;
            /// <summary>
            /// Returns the stored zip for any URL.
            /// </summary>
            public Task<byte[]> DownloadZip(string url) => Task.FromResult(Zip);
            /// <summary>
            /// Every other call throws, so reaching beyond the download fails the check at once.
            /// </summary>
            public Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false) => throw new NotSupportedException();
            public Task<T> PostSecureAsync<T>(string apiUrl, string jString) => throw new NotSupportedException();
            public Task PostSecureAsyncNoRes(string apiUrl, string jString) => throw new NotSupportedException();
            public Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false) => throw new NotSupportedException();
            public Task<string> DownloadFile(string url) => throw new NotSupportedException();
        }

        /// <summary>
        /// A release zip lists its files in JSON; each .cyacd starts with the silicon id, then ':' rows of
        /// [array id, row (big-endian), length (big-endian), data, checksum].
        /// </summary>
        [Fact]
        public async Task FirmwarePackageRows()
        {
            var stream = new MemoryStream();
            // leaveOpen is true so the stream outlives the archive, whose disposal writes the zip
            // directory before ToArray reads it.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // Each entry's writer is disposed before the next entry is created, because a
                // ZipArchive in Create mode writes one entry stream at a time.
                void Add(string name, string text) { using var w = new StreamWriter(zip.CreateEntry(name).Open()); w.Write(text); }
                // The manifest names bare files while the entries sit under fw/, and the files
                // still load.
                Add("release.json", "{\"Ota_File_Structure\":[{\"Module\":\"bootloader\",\"SeqId\":1,\"FileName\":\"stack.cyacd\"},{\"Module\":\"ACC\",\"SeqId\":2,\"FileName\":\"acc.cyacd\"}]}");
                // This file uses CRLF endings with a blank line between rows, and the second file
                // uses LF only, so both line styles are parsed.
                Add("fw/stack.cyacd", "1E9602AA0000\r\n:0001020004DEADBEEFC1\r\n\r\n:01000300020102F7\r\n");
                Add("fw/acc.cyacd", "0E34119F0000\n:0000000001AA55\n");
            }
            var files = await new APIService(new ZipClient { Zip = stream.ToArray() }, null).GetFirmwareFiles("https://localhost/fw.zip");

            // The bootloader module becomes Stack in UI mode, and ACC becomes ACC.
            Assert.Equal((eFirmwareType.Stack, OTAMode.UI), (files[0].FirmwareType, files[0].Mode));
            Assert.Equal((eFirmwareType.ACC, OTAMode.ACC), (files[1].FirmwareType, files[1].Mode));
            // The first four bytes of the header line become the chip id.
            Assert.Equal(Hex("1E9602AA"), files[0].ChipId);
            // The row fields 0x0102 and 0x0003, read big-endian, give 258 and 3.
            Assert.Equal(new ushort[] { 258, 3 }, files[0].Rows.Select(r => r.RowNumberAsInt));
            Assert.Equal(Hex("DEADBEEF"), files[0].Rows[0].DataBytes);
            Assert.Equal(Hex("0102"), files[0].Rows[1].DataBytes);
            Assert.Equal(Hex("AA"), files[1].Rows.Single().DataBytes);
            // Each full row sums to zero mod 256; for example 00+01+02+00+04+DE+AD+BE+EF+C1 adds
            // up to 1024 = 4 x 256.
            Assert.All(files.SelectMany(f => f.Rows), r => Assert.Equal(0, r.FullRowBytes.Sum(b => b) % 256));
        }
    }
}
