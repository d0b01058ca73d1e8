using System;
using System.IO;
using System.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.Common.App;
using AlveFen.Common.Tests;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    /// <summary>
    /// Starts ZONEmeter as its start does (the user interface double set, the dispatchers started, Startup()),
    /// without the splash screen: the tests begin behind the licence gate, with the placeholder private key.
    /// </summary>
    public static class ZmtTestApp
    {
        public static ZmtAppController Start()
        {
            TestDispatchers.Start();
            if (!AppController.IsInstanceAssigned())
            {
                var controller = ZmtAppController.GetInstance();
                controller.UIMediator = new TestUIMediator();
                controller.Startup();
            }
            return ZmtAppController.GetInstance();
        }

        public static TestUIMediator UI => (TestUIMediator)Start().UIMediator;

        /// <summary>Pumps the user interface until the work and the user interface dispatchers are done.</summary>
        public static void Settle()
        {
            Assert.True(TestDispatchers.PumpUntil(() => !WorkDispatcher.GetInstance().IsPending && !UIDispatcher.GetInstance().IsPending));
        }

        public static MvcCommand Command(string category, string key)
        {
            return Start().Commands[category][key];
        }

        /// <summary>Executes a registered command, as a menu does, and waits for it.</summary>
        public static void Execute(string category, string key)
        {
            var command = Command(category, key);
            Assert.True(command.CanExecute(), category + "." + key);
            command.Execute();
            Settle();
        }

        /// <summary>Closes what earlier tests left open, without saving, and starts a new project.</summary>
        public static ZmtProjectContext NewProject()
        {
            UI.ConfirmAnswer = false;
            Assert.True(ZmtProjectContext.CloseAll());
            Settle();
            Execute("Project", "CmdDocumentNew");
            return ZmtProjectContext.SelectedProjectContext;
        }

        public static string TempFile(string name)
        {
            Directory.CreateDirectory(UI.Folder);
            return Path.Combine(UI.Folder, name);
        }
    }
}
