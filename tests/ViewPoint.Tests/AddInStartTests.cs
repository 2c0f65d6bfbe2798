/*
 * Starts the add-in's GlobalState twice, each time in a fresh application domain. It checks that a
 * preference set during the first start is read back by the second, and that the first start wrote
 * a log naming the application. Each start runs through DoCallBack inside its domain and hands
 * results out with SetData, which the test reads with GetData. The second domain starts only after
 * the first callback has returned and its GlobalState has been disposed.
 */
using System;
using System.IO;
using Talrelia.Diagnostics;
using Talrelia.ViewPoint;
using Talrelia.ViewPoint.Data;
using Xunit;

namespace ViewPoint.Tests
{
    /// <summary>The add-in's start (Talrelia.ViewPoint.AddIn GlobalState) without its WPF part, as the host loads the add-in twice.</summary>
    public class AddInStartTests
    {
        [Fact]
        public void StartReadsThePreferencesTheLastStartSavedAndWritesTheLog()
        {
            AppDomain first = NewDomain(), second = NewDomain();
            try
            {
                first.DoCallBack(FirstLoad);
                second.DoCallBack(SecondLoad);

                Assert.Equal(23, second.GetData("handsets"));
                string log = (string)first.GetData("log");
                // FileShare.ReadWrite lets the file be read even while another handle in the
                // still-loaded first domain has it open for writing.
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("Application: Viewpoint", reader.ReadToEnd());
                }
            }
            finally
            {
                AppDomain.Unload(first);
                AppDomain.Unload(second);
            }
        }

        private static AppDomain NewDomain()
        {
            // Copies this domain's setup so the new domain resolves the same assemblies and
            // configuration.
            return AppDomain.CreateDomain("add-in", null, AppDomain.CurrentDomain.SetupInformation);
        }

        private static void FirstLoad()
        {
            using (new GlobalState("localhost"))
            {
                // The value 23 is changed while GlobalState is live, and the second start must
                // read it back.
                PreferenceOptions.Instance.NumberSimulatedHandsets = 23;
                // The full path is passed out, because the log's relative name would be resolved
                // against the other domain's state.
                AppDomain.CurrentDomain.SetData("log", Path.GetFullPath(Log.LogFileName));
            }
        }

        private static void SecondLoad()
        {
            using (new GlobalState("localhost"))
            {
                AppDomain.CurrentDomain.SetData("handsets", PreferenceOptions.Instance.NumberSimulatedHandsets);
                // Replaces the preferences with defaults after the saved value has been read and
                // passed out.
                PreferenceOptions.Instance = new PreferenceOptions();
            }
        }
    }
}
