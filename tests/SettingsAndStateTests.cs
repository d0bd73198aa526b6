/*
 * Unit tests for two static helpers: one checks that a settings object survives being written to
 * and read back from a temporary XML file and from a StringBuilder, the other subscribes to every
 * static event of the frame-variables class, raises them in turn and checks the exact order of
 * handler calls and the DSO flag afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ML;
using Xunit;

namespace Tests
{
    public class SettingsAndStateTests
    {
        public class Settings
        {
            public string Name = "default";
            /// <summary>
            /// Initialized here because the test's collection initializer Values = { 1, 2 } adds to
            /// the existing list; a null list would throw.
            /// </summary>
            public List<ushort> Values = new List<ushort>();
        }

        [Fact]
        public void SerializationHelper_RoundTripsThroughFileAndStringBuilder()
        {
            // A fresh GUID in the name keeps concurrent test runs from sharing or overwriting one
            // file.
            string fileName = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // The file does not exist yet, so the helper is expected to return a new default
                // instance rather than throw.
                Assert.Equal("default", SerializationHelper.DeSerialize<Settings>(fileName).Name);

                SerializationHelper.Serialize(new Settings { Name = "board", Values = { 1, 2 } }, fileName);
                var fromFile = SerializationHelper.DeSerialize<Settings>(fileName);
                Assert.Equal("board", fromFile.Name);
                Assert.Equal(new ushort[] { 1, 2 }, fromFile.Values);

                var sb = new StringBuilder();
                SerializationHelper.Serialize(fromFile, ref sb);
                Assert.Contains("<Name>board</Name>", sb.ToString());
                Assert.Equal(new ushort[] { 1, 2 }, SerializationHelper.DeSerialize<Settings>(sb).Values);
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup also works when
                // serialization failed before creating it.
                File.Delete(fileName);
            }
        }

        [Fact]
        public void FenlatoFrameVariables_RaisesItsEventsAndEntersAndLeavesLoadingMode()
        {
            var raised = new List<string>();
            // Raising the same event from inside its own handler checks re-entrancy.
            EventHandler starting = (s, e) => { raised.Add("starting"); FenlatoFrameVariables.OnBertLineRateStarting(); };
            EventHandler complete = (s, e) => raised.Add("complete");
            // Records the flag's value at the moment the reset event fires.
            EventHandler reset = (s, e) => raised.Add("reset " + FenlatoFrameVariables.IsBertApplyLineRateInitiatedFromDSO);
            EventHandler scope = (s, e) => raised.Add("scope");
            FenlatoFrameVariables.BertInitStartHandler enter = () => raised.Add("enter");
            FenlatoFrameVariables.BertInitStartHandler exit = () => raised.Add("exit");
            // These events are static, so every subscription is removed in finally to keep
            // handlers from leaking into other tests.
            FenlatoFrameVariables.BertLineRateStarting += starting;
            FenlatoFrameVariables.BertLineRateComplete += complete;
            FenlatoFrameVariables.DsoLoopbackConnectNeedsBertReset += reset;
            FenlatoFrameVariables.OnScopeChannelsUpdate += scope;
            FenlatoFrameVariables.OnLoadModeEnter += enter;
            FenlatoFrameVariables.OnLoadModeExit += exit;
            try
            {
                // The expected log puts enter right after starting and exit right after complete.
                FenlatoFrameVariables.OnBertLineRateStarting();
                FenlatoFrameVariables.OnBertLineRateComplete();
                FenlatoFrameVariables.OnDsoLoopbackConnectNeedsBertReset();
                FenlatoFrameVariables.UpdateScopeChannel();
            }
            finally
            {
                FenlatoFrameVariables.BertLineRateStarting -= starting;
                FenlatoFrameVariables.BertLineRateComplete -= complete;
                FenlatoFrameVariables.DsoLoopbackConnectNeedsBertReset -= reset;
                FenlatoFrameVariables.OnScopeChannelsUpdate -= scope;
                FenlatoFrameVariables.OnLoadModeEnter -= enter;
                FenlatoFrameVariables.OnLoadModeExit -= exit;
            }

            // a handler that raises the same event again is not re-entered
            Assert.Equal(new[] { "starting", "enter", "complete", "exit", "reset True", "scope" }, raised);
            // The flag seen as True during the reset event is expected to be cleared once it
            // finishes.
            Assert.False(FenlatoFrameVariables.IsBertApplyLineRateInitiatedFromDSO);
        }
    }
}
