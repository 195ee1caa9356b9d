/*
 * Unit tests of small SDK rules that need no server. Retry interval, batch size and timeout
 * schedules clamp at their last entry. The focus timer and the time tracker need their interval
 * strictly exceeded. Service URLs are built from protocol, environment and optional port, and
 * errors are read from failure DTOs and from WWW responses. Cheat data is attached only for some
 * flag combinations, every event result but SUCCESS becomes an error, and an event without a
 * result still gets a callback. The core helpers for time, GUIDs, truncation, callbacks, gzip and
 * MD5 keep their outputs. The test that changes static ServiceEndpoint settings restores them in
 * finally.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Sytebex.ClientSdk.API.DataTypes;
using Sytebex.ClientSdk.Config;
using Sytebex.ClientSdk.Managers.GameEvent;
using Sytebex.ClientSdk.Retries;
using Sytebex.ClientSdk.Timing;
using Sytebex.ClientSdk.Web;
using Sytebex.ClientSdk.Web.DTO;
using Sytebex.ClientSdk.Web.DTO.Response;
using Sytebex.ClientSdk.Web.DTO.Response.Common;
using Sytebex.Core.Extensions;
using Sytebex.Core.Utils;
using Sytebex.source.ClientSdk.Retries;
using Sytebex.source.Core.Zip;
using Xunit;

namespace Sytebex.Tests
{
    public class RuleTests
    {
        [Fact]
        public void RetryScheduleBatchSizeAndTimeoutClampAtTheirLastEntry()
        {
            var timing = new RetryTiming();
            // Retry numbers start at 1, so 0 throws: retry 1 waits 3 seconds, and from retry 5 on
            // the wait stays at the last entry, 60 seconds.
            Assert.Equal(3, timing.GetRetrySeconds(1));
            Assert.Equal(60, timing.GetRetrySeconds(5));
            Assert.Equal(60, timing.GetRetrySeconds(7));
            Assert.Throws<ArgumentOutOfRangeException>(() => timing.GetRetrySeconds(0));
            // Retry 5 is the first one counted as the highest interval, matching the first retry
            // that reaches 60 seconds.
            Assert.False(timing.IsAtHighestInterval(4));
            Assert.True(timing.IsAtHighestInterval(5));
            Assert.Throws<ArgumentOutOfRangeException>(() => timing.IsAtHighestInterval(-1));

            var batchSize = new BatchSizeAtRetry();
            // Unlike the retry timing, batch size accepts retry 0: it starts at 20, shrinks to 2
            // by retry 3 and clamps at 1 by retry 9.
            Assert.Equal(20, batchSize.GetBatchSize(0));
            Assert.Equal(2, batchSize.GetBatchSize(3));
            Assert.Equal(1, batchSize.GetBatchSize(9));
            Assert.Throws<ArgumentOutOfRangeException>(() => batchSize.GetBatchSize(-1));

            var timeout = new TimeoutAtRetry();
            // The timeout grows from 8000 ms at retry 1 to 15000 ms at retry 2 and stays at 20000
            // ms from some later retry, here 8.
            Assert.Equal(8000, timeout.GetTimeoutMillis(1));
            Assert.Equal(15000, timeout.GetTimeoutMillis(2));
            Assert.Equal(20000, timeout.GetTimeoutMillis(8));
            Assert.Throws<ArgumentOutOfRangeException>(() => timeout.GetTimeoutMillis(-1));
        }

        [Fact]
        public void FocusTimerAndTimeTrackerNeedTheirIntervalStrictlyPassed()
        {
            var start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            var focus = new AppFocusTimer(start);
            // Exactly 5 minutes after start is not yet a new session; 1 ms more is.
            Assert.False(focus.IsNewGamingSession(start.AddMinutes(5)));
            Assert.True(focus.IsNewGamingSession(start.AddMinutes(5).AddMilliseconds(1)));
            focus.RegisterFocusLost(start.AddMinutes(4));
            // Focus lost at minute 4 becomes the new reference, so minute 9 is exactly 5 minutes
            // later and still not a new session.
            Assert.False(focus.IsNewGamingSession(start.AddMinutes(9)));

            var tracker = new TimeTracker(10);
            // The first call passes, and each call that passes moves the reference: +10 s is not
            // strictly past start, +11 s is and becomes the reference, so +15 s is only 4 s later
            // and fails.
            Assert.True(tracker.HasTimePassed(start));
            Assert.False(tracker.HasTimePassed(start.AddSeconds(10)));
            Assert.True(tracker.HasTimePassed(start.AddSeconds(11)));
            Assert.False(tracker.HasTimePassed(start.AddSeconds(15)));
        }

        [Fact]
        public void EndpointUrlsTakePortAndEnvironmentUrl()
        {
            var protocol = ServiceEndpoint.protocol;
            // A fixed protocol makes the expected URLs exact; the old value is restored in
            // finally.
            ServiceEndpoint.protocol = "https";
            try
            {
                var environment = new EnvironmentData("dev", null);
                var endpoints = new ServiceEndpointData(environment);
                // With no port set, the URLs carry none, and the environment name dev appears in
                // the host names.
                Assert.Equal("https://api-dev.game-backend.example/player", endpoints.PlayerService);
                Assert.Equal("https://channel-dev.game-backend.example/events", endpoints.ChannelService);

                ServiceEndpoint.port = 8443;
                // The endpoints object built earlier reflects the change, and the log host takes
                // the second argument, qa-eu, while the environment name becomes qa.
                environment.ChangeEnvironment("qa", "qa-eu");
                Assert.Equal("qa", environment.EnvironmentName);
                Assert.Equal("https://log-qa-eu.game-backend.example:8443/log", endpoints.LogService);
                // The editor URL takes the port but no environment in its host, even when qa is
                // passed.
                Assert.Equal("https://editor-secure.game-backend.example:8443/editor", ServiceEndpoint.GetUrl(Service.Editor, "qa"));
            }
            finally
            {
                ServiceEndpoint.protocol = protocol;
                ServiceEndpoint.port = -1;
            }
        }

        [Fact]
        public void ErrorsAreReadFromFailuresAndResponses()
        {
            var failure = JsonConvert.DeserializeObject<FailureDto>("{\"failureType\":\"invalid_event\",\"failureData\":{\"type\":\"T\",\"message\":\"M\"}}");
            var error = new Error(failure);
            Assert.Equal("invalid_event", error.ErrorCode);
            // The message joins the failure type, then the failure data's type and message, each
            // followed by ": ".
            Assert.Equal("invalid_event: T: M", error.GetErrorMessage());
            // A failure without failureData, or no failure at all, gives the code
            // unreadable_error.
            Assert.Equal("unreadable_error", new Error(new FailureDto { failureType = "x" }).ErrorCode);
            Assert.Equal("unreadable_error", new Error((FailureDto)null).ErrorCode);
            // A timeout has an empty message, so only the code and the separator remain.
            Assert.Equal("client_timeout: ", Error.Timeout().GetErrorMessage());

            // Without an error text the response counts as a success, whatever its body.
            Assert.Null(WwwWebHelper.GetErrorFromResponse(new WwwResponse { body = "{}" }));
            Assert.Equal("client_timeout", WwwWebHelper.GetErrorFromResponse(new WwwResponse { timeout = true }).ErrorCode);
            // An error response whose body is JSON takes its code and message from that body.
            var fromBody = WwwWebHelper.GetErrorFromResponse(new WwwResponse { error = "401 Unauthorized", body = "{\"errorCode\":\"invalid_session\",\"message\":\"gone\"}" });
            Assert.Equal("invalid_session", fromBody.ErrorCode);
            Assert.Equal("gone", fromBody.Message);
            // A body that is not JSON, or is empty, gives unreadable_error, and the message keeps
            // the status text.
            var unreadable = WwwWebHelper.GetErrorFromResponse(new WwwResponse { error = "500 Internal Server Error", body = "<html>" });
            Assert.Equal("unreadable_error", unreadable.ErrorCode);
            Assert.Contains("500 Internal Server Error", unreadable.Message);
            Assert.Equal("unreadable_error", WwwWebHelper.GetErrorFromResponse(new WwwResponse { error = "502 Bad Gateway", body = "" }).ErrorCode);
        }

        [Fact]
        public void CheatDataIsSentForCheatsAndUntrackedEventsOnly()
        {
            // Only the first combination of the two trailing flags gives no cheat data; in the
            // third, cheatEnabled is true but trackingEnabled is still false.
            Assert.Null(new PlayerEventRequest<object>("T", null, "u", "g", "1", true, false).cheatData);
            var untracked = new PlayerEventRequest<object>("T", null, "u", "g", "1", false, false).cheatData;
            Assert.False(untracked.cheatEnabled);
            Assert.False(untracked.trackingEnabled);
            var cheat = new PlayerEventRequest<object>("T", null, "u", "g", "1", true, true).cheatData;
            Assert.True(cheat.cheatEnabled);
            Assert.False(cheat.trackingEnabled);
        }

        [Fact]
        public void EveryResultButSuccessIsAnEventError()
        {
            var results = JsonConvert.DeserializeObject<GameEventResults>(
                "{\"eventResults\":[{\"eventId\":\"a\",\"eventResultType\":\"SUCCESS\"}," +
                "{\"eventId\":\"b\",\"eventResultType\":\"FAILURE\",\"failure\":{\"failureType\":\"invalid_event\",\"failureData\":{\"type\":\"t\",\"message\":\"m\",\"skipUploadLogs\":true}}}," +
                "{\"eventId\":\"c\",\"eventResultType\":\"FAILURE_RECONCILE\"}]}");
            // Only the two results that are not SUCCESS become errors; the one without a failure
            // gets an empty error code and skipUploadLogs false.
            var errors = GameEventErrorExtractor.GetAllGameEventErrorsWithWrapper(results);
            Assert.Equal(2, errors.Count);
            Assert.Equal("b", errors[0].eventId);
            Assert.Equal("invalid_event", errors[0].error.ErrorCode);
            Assert.True(errors[0].skipUploadLogs);
            Assert.Equal("FAILURE_RECONCILE", errors[1].eventResultType);
            Assert.Equal(string.Empty, errors[1].error.ErrorCode);
            Assert.False(errors[1].skipUploadLogs);

            // An event the server sent no result for is answered with an error, and the rest of
            // the batch is still answered.
            var answers = new List<Error>();
            var unanswered = SdkClient.NewEvent("COLLECT", "{}", (data, error) => answers.Add(error));
            var answered = SdkClient.NewEvent("COLLECT", "{}", (data, error) => answers.Add(error));
            // The results name only the second event, so the first is answered with an error whose
            // code is empty and the second with null, both in list order.
            var onlyOne = new GameEventResults { eventResults = { new EventResultDto { eventId = answered.eventId, eventResultType = "SUCCESS" } } };
            new GameEventBatchCallbackDispatcher().DispatchCallbacks(new List<GameEvent> { unanswered, answered }, onlyOne);
            Assert.Equal(2, answers.Count);
            Assert.Equal(string.Empty, answers[0].ErrorCode);
            Assert.Null(answers[1]);
        }

        [Fact]
        public void CoreConversionsKeepTheirRules()
        {
            // Text that is not a number gives null instead of throwing.
            Assert.Null("not a number".ToDateTimeUtcFromUnixMs());
            var time = "1500000000123".ToDateTimeUtcFromUnixMs().Value;
            Assert.Equal(DateTimeKind.Utc, time.Kind);
            // 1500000000123 ms is read as a UTC time and written back as the same millisecond
            // string.
            Assert.Equal("1500000000123", time.ToMillisSince1970());
            // The same string always maps to the same GUID, and different strings to different
            // ones.
            Assert.Equal("http://a/b.png".ToGuid(), "http://a/b.png".ToGuid());
            Assert.NotEqual("http://a/b.png".ToGuid(), "http://a/c.png".ToGuid());
            Assert.Equal("abc", "abcdef".Truncate(3));
            // A string no longer than the limit comes back unchanged.
            Assert.Equal("ab", "ab".Truncate(3));
            Assert.False(DelegateHelper.IsValidCallback(null));
            Action callback = () => { };
            Assert.True(callback.IsValidCallback());
            var gzipped = ZipUtil.GzipCompress("payload ä");
            // Compressing and decompressing round-trips a non-ASCII character, and plain bytes are
            // not taken for gzip content.
            Assert.True(ZipUtil.SeemsToBeGzipContent(gzipped));
            Assert.False(ZipUtil.SeemsToBeGzipContent(new byte[] { 0x7b, 0x7d }));
            Assert.Equal("payload ä", ZipUtil.GzipDecompress(gzipped));
            // The MD5 of "abc" is the standard test value, written as lowercase hex.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Sytebex.Core.Crypto.Md5.CreateMd5("abc"));
        }
    }
}
