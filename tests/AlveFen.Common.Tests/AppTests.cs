/*
 * Exercises the common application layer on the test controller. It covers offline and online
 * licence activation with their error keys, the activation dialog, a command gated on a licensed
 * feature, and the file format header in XML documents. It also covers recent documents, the About
 * dialog's rating, the progress dialog, loggers and the file chooser. Every test starts the
 * controller first. Tests that change the UI answers or create temporary folders restore or delete
 * them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.Common.Persistence.Xml;
using Xunit;

namespace AlveFen.Common.Tests
{
    /// <summary>
    /// A command gated by the licence feature that ActivationFeature names. It counts its
    /// executions so a test can see whether DoExecute actually ran.
    /// </summary>
    public class TstPlotObjectCommand : RichCommand
    {
        public const string CmdPlotObjectCut = "CmdPlotObjectCut";

        public TstPlotObjectCommand(string key) : base(key)
        {
        }

        /// <summary>
        /// Adds the single cut command to a set under its key. The test reads it back from the
        /// controller's PlotObject commands.
        /// </summary>
        public static void Register(AlveFen.FFrx.Mvc.MvcCommandSet commandSet)
        {
            commandSet.Add(new TstPlotObjectCommand(CmdPlotObjectCut));
        }

        public int Executed { get; private set; }

        /// <summary>
        /// Without this feature activated, executing the command leaves Executed at 0 and shows an
        /// activation message instead, as the test below checks.
        /// </summary>
        protected override string ActivationFeature => "CUTTING";

        protected override void DoExecute() => Executed++;
    }

    public class AppTests
    {
        /// <summary>
        /// Finds a chooser command by key. Single throws if no command, or more than one, matches.
        /// </summary>
        private static AlveFen.FFrx.Mvc.MvcCommand Command(FileChooserViewModel chooser, string key) => chooser.Commands.Single(c => c.Key == key);

        private const string Placeholder = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";

        [Fact]
        public void Activation_Offline_RefusesWrongKeys_WithTheirErrorKeys()
        {
            var activation = TstAppController.Start().Activation;
            // Reset(true) runs first, so each check starts from a reset activation.
            activation.Reset(true);

            // A key far shorter than five groups of five fails as invalid_licensekey. A
            // well-formed key passed as both licence and activation key fails as
            // unknown_private_key.
            Assert.False(activation.Activate("ABC-12", "Owner", Placeholder));
            Assert.Equal(AppActivationErrorKey.invalid_licensekey, activation.ErrorKey);
            Assert.False(activation.Activate("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2", "Owner", "ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2"));
            Assert.Equal(AppActivationErrorKey.unknown_private_key, activation.ErrorKey);
            // Evaluate reports a malformed key with the evaluation error key. A well-formed key
            // still ends as unknown_private_key.
            Assert.False(activation.Evaluate("not a key", ""));
            Assert.Equal(AppActivationErrorKey.evaluation, activation.ErrorKey);
            Assert.False(activation.Evaluate("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2", ""));
            Assert.Equal(AppActivationErrorKey.unknown_private_key, activation.ErrorKey);
            // None of these failures leaves the product activated or in evaluation.
            Assert.False(activation.IsActivated);
            Assert.False(activation.IsEvaluation);
        }

        [Fact]
        public void Activation_Online_IsRefusedByTheServiceStandIn()
        {
            var activation = TstAppController.Start().Activation;
            activation.Reset(true);

            // Online activation and evaluation both fail here, with the activation and evaluation
            // error keys. Reading the activation from configuration of all scopes does not
            // activate either.
            Assert.False(activation.ActivateOnline("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2"));
            Assert.Equal(AppActivationErrorKey.activation, activation.ErrorKey);
            Assert.False(activation.EvaluateOnline());
            Assert.Equal(AppActivationErrorKey.evaluation, activation.ErrorKey);
            activation.ActivateFromConfiguration(AlveFen.FFrx.Persistence.Config.ConfigScope.All);
            Assert.False(activation.IsActivated);
        }

        [Fact]
        public void ActivationDialog_IsCreatedWithNoKeyHeld_AndItsOfflineActivationRefusesAWrongKey()
        {
            var app = TstAppController.Start();
            app.Activation.Reset(true);

            var dialog = AppActivationViewModel.GetInstance();
            dialog.ActivateOnlineViewModel.LicenseKey = "ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2";
            dialog.ActivateOfflineViewModel.ActivationKey = "ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2";
            // The dialog's offline activation completes asynchronously, so the test pumps until
            // the navigation reaches the error page.
            dialog.Commands["AppActivation"][AppActivationCommand.CmdActivationActivateOffline].Execute();

            Assert.True(TestDispatchers.PumpUntil(() => dialog.Navigation.Current == dialog.ErrorViewModel));
            Assert.True(dialog.ShowError);
            Assert.Equal(AppActivationErrorKey.unknown_private_key, app.Activation.ErrorKey);
        }

        [Fact]
        public void Activation_NotActivated_CommandNeedingALicensedFeatureRefusesWithTheMessage()
        {
            var app = TstAppController.Start();
            app.Activation.Reset(true);
            var command = (TstPlotObjectCommand)app.Commands["PlotObject"][TstPlotObjectCommand.CmdPlotObjectCut];
            TstAppController.UI.Messages.Clear();

            // Execute returns before the command is handled. The short sleep lets it finish before
            // the counter and the message are checked.
            command.Execute();
            AlveFen.FFrx.Threading.Dispatcher.Sleep(100);

            Assert.Equal(0, command.Executed);
            // Only the start of the message key is compared.
            Assert.StartsWith("Message_Activation_NoFeatureL", TstAppController.UI.Messages.Single());
            Assert.False(app.Activation.ContainsActivatedFeature("CUTTING"));
        }

        [Fact]
        public void XDocumentEx_WritesAndReadsTheHeader_AndEvaluatesOtherFiles()
        {
            TstAppController.Start();
            // A format header for product tst, version 1.2. It is written into a document in a
            // fresh temporary folder and read back.
            var expected = new XDocumentEx.FFEFormat("tst", new Version("1.2"));
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alvefen-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var file = Path.Combine(folder, "plan.tst");
                var document = new XDocument(new XElement("TestProject"));
                // The declaration and the format header are written before saving, so
                // TryReadFFEFormat finds the header after loading.
                document.WriteXmlDeclaration();
                document.WriteFFEFormat(expected);
                document.Save(file);

                var read = XDocument.Load(file);
                Assert.True(read.TryReadFFEFormat(out var format));
                Assert.True(expected.Compare(format));
                // A file with the same product and version passes Evaluate.
                Assert.True(read.Evaluate(file, expected));

                // With the confirm answer set to no, a 1.1 header is refused and
                // Message_FileFormat_Older is shown.
                TstAppController.UI.ConfirmAnswer = false;
                TstAppController.UI.Messages.Clear();
                var older = new XDocument(new XElement("TestProject"));
                older.WriteFFEFormat(new XDocumentEx.FFEFormat("tst", new Version("1.1")));
                Assert.False(older.Evaluate(file, expected));
                Assert.StartsWith("Message_FileFormat_Older", TstAppController.UI.Messages.Single());

                var other = new XDocument(new XElement("Other"));
                var otherFormat = expected;
                otherFormat.Product = "OtherApp";
                other.WriteFFEFormat(otherFormat);
                // A header with another product is refused as unsupported. Last is used because
                // the older file's message is still in the list.
                Assert.False(other.Evaluate(file, expected));
                Assert.StartsWith("Message_FileFormat_Unsupported", TstAppController.UI.Messages.Last());

                // Answering yes accepts the older file and leaves a backup named plan.bak.tst
                // beside the original.
                TstAppController.UI.ConfirmAnswer = true;
                Assert.True(older.Evaluate(file, expected));
                Assert.True(File.Exists(Path.Combine(folder, "plan.bak.tst")));
            }
            finally
            {
                TstAppController.UI.ConfirmAnswer = false;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RecentDocuments_KeepsTheLastPathsNewestFirst_AcrossARestart()
        {
            TstAppController.Start();
            var recent = RecentDocuments.GetInstance();
            string opened = null;
            // At most three paths are kept, and each Add puts its path in front. After a, b, c, d,
            // b the list is b, d, c, and a has dropped out.
            recent.Initialize(path => opened = path, 3);
            foreach (var path in new[] { "a.tst", "b.tst", "c.tst", "d.tst", "b.tst" })
                recent.Add(path);
            // Finish followed by a second Initialize acts as a close and restart. The items
            // survive, and Open hands the path to the callback.
            recent.Finish();

            recent.Initialize(path => opened = path, 3);
            recent.Open(recent.Items.First());

            Assert.Equal(new[] { "b.tst", "d.tst", "c.tst" }, recent.Items);
            Assert.Equal("b.tst", opened);
        }

        [Fact]
        public void About_SendReview_ReachesTheServiceStandIn_AndStoresTheRating()
        {
            var app = TstAppController.Start();
            var about = AboutViewModel.GetInstance();
            // The rating and text set on the dialog are stored in the configuration, and the text
            // sent out contains rating=4.
            about.ProductRating = 4;
            about.ProductReview = "Good";

            about.SendReview();

            Assert.Equal(4, app.Configuration.ReadIntValue("ProductRating", -1));
            Assert.Equal("Good", app.Configuration.ReadStringValue("ProductReview"));
            Assert.Contains("rating=4", TstAppController.Stub.LastReview);
        }

        [Fact]
        public void Progress_BegunAndEndedOnAWorker_ShowsAndHidesTheDialogOnce()
        {
            TstAppController.Start();
            var dialog = ProgressViewModel.GetInstance();
            var shown = new System.Collections.Generic.List<string>();
            Action start = () => shown.Add("Start"), stop = () => shown.Add("Stop");
            dialog.Start += start;
            dialog.Stop += stop;
            try
            {
                // Progress named Work. Its Start and Stop run on a worker thread, yet after
                // pumping, the dialog's Start and Stop events must each be raised once, in that
                // order.
                var progress = new Progress("Work", 0, true, false, true);
                System.Threading.Tasks.Task.Run(() => { progress.Start(); progress.Stop(); }).Wait();   // both before the UI runs the callbacks

                Assert.True(TestDispatchers.PumpUntil(() => shown.Contains("Stop")));
                Assert.Equal(new[] { "Start", "Stop" }, shown);
            }
            finally
            {
                // The handlers are removed because the dialog is one shared instance that other
                // tests also use.
                dialog.Start -= start;
                dialog.Stop -= stop;
            }
        }

        [Fact]
        public void Loggers_OfTwoOwners_BothWriteToTheLog()
        {
            var app = TstAppController.Start();
            // Two loggers with different owners each write the same random mark once. The log file
            // is opened with ReadWrite sharing so it can be read while still open for writing.
            // Splitting on the mark gives one more part than the number of occurrences, so 2 means
            // both lines arrived.
            var first = app.CreateLogger(this);
            var second = app.CreateLogger(app);
            var mark = Guid.NewGuid().ToString("N");

            first.Info(mark, "first");
            first.Flush();
            second.Info(mark, "second");
            second.Flush();

            using (var log = new StreamReader(new FileStream(Path.Combine(app.OpenApplicationDataFolder(), app.AppName + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Equal(2, log.ReadToEnd().Split(mark).Length - 1);
        }

        [Fact]
        public void FileChooser_BrowsesFolders_ChoosesAFile_AndRefusesAnEmptyName()
        {
            TstAppController.Start();
            // A temporary home folder holding a plans folder, which contains one .tst file and one
            // .txt file.
            var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alvefen-" + Guid.NewGuid().ToString("N")));
            try
            {
                home.CreateSubdirectory("plans");
                File.WriteAllText(Path.Combine(home.FullName, "plans", "hall.tst"), "");
                File.WriteAllText(Path.Combine(home.FullName, "plans", "notes.txt"), "");
                var chooser = new FileChooserViewModel { FileChooserType = FileChooserType.SaveFile, FileExtension = ".tst", HomeDirectory = home };
                chooser.OpenDirectory(home);

                // At home the only item is the plans folder. Selecting it and going Down enters
                // it, where only hall.tst is listed because of the .tst extension.
                var plans = chooser.GetChildren("Items").Single();
                plans["IsSelected"] = true;
                Command(chooser, "CmdFileChooserDown").Execute();
                Assert.Equal("plans", chooser.CurrentDirectory.Name);
                var files = chooser.GetChildren("Items");
                Assert.Equal(new object[] { "hall.tst" }, files.Select(f => (object)f["Name"]));

                // Ok cannot execute while no file is selected.
                Assert.False(Command(chooser, "CmdFileChooserOk").CanExecute());
                files.Single()["IsSelected"] = true;
                // Choosing an existing file for saving asks whether to overwrite. The yes answer
                // lets the chooser finish with Ok and the full path.
                TstAppController.UI.ConfirmAnswer = true;
                TstAppController.UI.Messages.Clear();
                Command(chooser, "CmdFileChooserOk").Execute();

                Assert.Equal(new[] { "Message_FileChooser_OverwriteFile" }, TstAppController.UI.Messages);
                Assert.True(chooser.Ok);
                Assert.Equal(Path.Combine(home.FullName, "plans", "hall.tst"), chooser.FilePath);
            }
            finally
            {
                TstAppController.UI.ConfirmAnswer = false;
                home.Delete(true);
            }
        }
    }
}
