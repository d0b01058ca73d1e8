/*
 * Tests the framework under the application. It covers entity metadata and instance creation in
 * MetaSession, and XML serialization of an object graph with id references. It also covers
 * observers, selection and visibility in MvcContext, the undo manager, binding method lookup,
 * command registration and dispatch, XmlConfig settings files with legacy values and scopes, and
 * the work and UI dispatchers. CreateSession registers the test entities, and CreateProject builds
 * the shared graph: one plot holding a circle and a square, with the circle highlighted. Tests
 * that serialize, observe, undo or run commands start the test dispatchers first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AlveFen.FFrx.Binding;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence.Config;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.FFrx.Threading;
using Xunit;

namespace AlveFen.Common.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// The standard XML namespace, in which the serializer writes the id and idref attributes
        /// read below.
        /// </summary>
        private static readonly XNamespace XmlNs = "http://www.w3.org/XML/1998/namespace";

        /// <summary>
        /// Registers every entity type of the assembly that holds TestProject, so the test entities
        /// and their columns are known.
        /// </summary>
        private static MetaSession CreateSession()
        {
            var session = new MetaSession();
            session.RegisterEntities(typeof(TestProject).Assembly);
            return session;
        }

        /// <summary>
        /// Builds project Hall with one plot holding a circle of size 1.5 first and a filled square
        /// of size 2 second, with the circle as the plot's highlighted shape. The plot is returned
        /// through the out parameter.
        /// </summary>
        private static TestProject CreateProject(MvcContext context, out TestPlot plot)
        {
            var project = context.MetaSession.CreateInstance<TestProject>(context);
            project.Name = "Hall";
            plot = context.MetaSession.InsertReferenceInstance<TestPlot>(project);
            var circle = context.MetaSession.InsertReferenceInstance<TestCircle>(plot, c => c.Size = 1.5);
            context.MetaSession.InsertReferenceInstance<TestSquare>(plot, s => { s.Size = 2; s.Filled = true; });
            plot.Highlighted = circle;
            return project;
        }

        [Fact]
        public void XmlSession_WritesAndReadsBackTheGraph_WithCrossReferenceById()
        {
            TestDispatchers.Start();
            var context = new MvcContext(CreateSession());
            var project = CreateProject(context, out var plot);
            project.Origin.X = 10;
            project.Origin.Y = -2.5;

            var document = new XDocument();
            new XmlSession(context.MetaSession).Serialize(document, project);

            var root = document.Root;
            Assert.Equal("TestProject", root.Name.LocalName);
            Assert.Equal("Hall", (string)root.Attribute("Name"));
            // Shapes are written in list order, and a Type attribute names each one's subclass.
            var shapes = root.Descendants("Shapes").Single().Elements().ToArray();
            Assert.Equal(new[] { "Circle", "Square" }, shapes.Select(s => (string)s.Attribute("Type")));
            // The highlighted shape is written as a reference: its idref equals the id on the
            // first shape element.
            var idref = (string)root.Descendants("Highlighted").Single().Elements().Single().Attribute(XmlNs + "idref");
            Assert.Equal(idref, (string)shapes[0].Attribute(XmlNs + "id"));

            // Reading from a reparsed string checks the text form. Parents are set again, and the
            // highlighted reference resolves to the very object that is the first shape.
            var read = new XmlSession(context.MetaSession).Deserialize<TestProject>(XDocument.Parse(document.ToString()), context);
            Assert.Equal("Hall", read.Name);
            Assert.Equal(10, read.Origin.X);
            Assert.Equal(-2.5, read.Origin.Y);
            var readPlot = read.Plots.Single();
            Assert.Same(read, readPlot.Parent);
            Assert.Equal(new[] { 1.5, 2.0 }, readPlot.Shapes.Select(s => s.Size));
            Assert.IsType<TestCircle>(readPlot.Shapes.First());
            Assert.True(((TestSquare)readPlot.Shapes.Last()).Filled);
            Assert.Same(readPlot.Shapes.First(), readPlot.Highlighted);
        }

        [Fact]
        public void XmlSession_LeavesDeletedObjectsOut()
        {
            TestDispatchers.Start();
            var context = new MvcContext(CreateSession());
            var project = CreateProject(context, out var plot);
            plot.Shapes.Last().Delete();

            var document = new XDocument();
            new XmlSession(context.MetaSession).Serialize(document, project);

            // The deleted square is left out, so only the circle is written.
            Assert.Equal(new[] { "Circle" }, document.Root.Descendants("Shapes").Single().Elements().Select(s => (string)s.Attribute("Type")));
        }

        [Fact]
        public void MetaSession_CreateInstance_AppliesInitValueAndInitValueExpression()
        {
            var session = CreateSession();
            var project = session.CreateInstance<TestProject>();
            project.Name = "Hall";

            var plot = session.InsertReferenceInstance<TestPlot>(project);

            // Decimals 3 comes from an initial value, and the plot title from an expression over
            // the project's Name: Hall gives "Hall plot". Origin is created as well.
            Assert.Equal(3, project.Decimals);
            Assert.Equal("Hall plot", plot.Title);
            Assert.NotNull(project.Origin);
        }

        [Fact]
        public void MetaSession_InsertReferenceInstance_PutsTheInstanceAtTheIndex()
        {
            var session = CreateSession();
            var plot = session.InsertReferenceInstance<TestPlot>(session.CreateInstance<TestProject>());
            var first = session.InsertReferenceInstance<TestCircle>(plot);
            var last = session.InsertReferenceInstance<TestCircle>(plot);

            // Index 1 places the square between the two circles. Null is passed as the
            // initializer.
            var middle = session.InsertReferenceInstance<TestSquare>(plot, null, 1);

            Assert.Equal(new TestShape[] { first, middle, last }, plot.Shapes);
            Assert.Same(plot, middle.Parent);
        }

        [Fact]
        public void MetaSession_AddReferenceInstanceSet_PutsTheSetAtTheIndex_InItsOrder()
        {
            var session = CreateSession();
            var plot = session.InsertReferenceInstance<TestPlot>(session.CreateInstance<TestProject>());
            var first = session.InsertReferenceInstance<TestCircle>(plot);
            var last = session.InsertReferenceInstance<TestCircle>(plot);
            // Both are created with the plot as owner but are not yet in its list.
            // AddReferenceInstanceSet inserts them at index 1 in their own order.
            var added = new TestShape[] { session.CreateInstance<TestSquare>(plot), session.CreateInstance<TestCircle>(plot) };

            session.AddReferenceInstanceSet(plot, added, 1);

            Assert.Equal(new[] { first, added[0], added[1], last }, plot.Shapes);
        }

        /// <summary>
        /// Wraps an int field for value access. The attribute declares the wrapped value type as
        /// int.
        /// </summary>
        [ValueAccessType(typeof(int))]
        public class TestCounter : IValueAccessGetter, IValueAccessSetter
        {
            public int Count;

            public bool CanReadValueAccess => true;

            public bool CanWriteValueAccess => true;

            public object ValueAccess { get => Count; set => Count = (int)value; }
        }

        [Entity]
        public class TestCounted
        {
            [Column]
            public TestCounter Counter { get; } = new TestCounter();
        }

        [Fact]
        public void MetaObject_SetValue_WritesThroughAValueAccessWrapperOfAValueType()
        {
            var counted = new TestCounted();
            // The Counter column has only a getter, so SetValue writes through the wrapper's
            // ValueAccess, and Count becomes 5.
            var column = CreateSession().GetEntity(typeof(TestCounted)).ColumnByName("Counter");

            Assert.True(column.SetValue(counted, 5));
            Assert.Equal(5, counted.Counter.Count);
        }

        [Fact]
        public void MetaSession_KeyedReferenceSet_AddsAndRemovesByKeyColumn()
        {
            var session = CreateSession();
            var library = session.CreateInstance<TestLibrary>();
            var plot = session.CreateInstance<TestPlot>(session.CreateInstance<TestProject>());
            plot.Caption = "Ground floor";

            // Inserting into a library keyed by Caption makes the library the plot's parent and
            // files the plot under "Ground floor".
            session.InsertReferenceInstance(library, plot);
            Assert.Same(plot, library.PlotsByCaption["Ground floor"]);
            Assert.Same(library, plot.Parent);

            // Removal succeeds and leaves the keyed set empty.
            Assert.True(session.RemoveReferenceInstance(library, plot));
            Assert.Empty(library.PlotsByCaption);
        }

        [Fact]
        public void MetaSession_HaveChanges_AfterAChangeAndNotBefore()
        {
            TestDispatchers.Start();
            var context = new MvcContext(CreateSession());
            var project = CreateProject(context, out var plot);
            // A newly built graph counts as changed for XML. Serializing it clears that state, and
            // a later size change sets it again.
            Assert.True(context.MetaSession.HaveChanges(project, MetaUsage.Xml));

            new XmlSession(context.MetaSession).Serialize(new XDocument(), project);
            Assert.False(context.MetaSession.HaveChanges(project, MetaUsage.Xml));

            plot.Shapes.First().Size = 4;
            Assert.True(context.MetaSession.HaveChanges(project, MetaUsage.Xml));
        }

        /// <summary>
        /// Records each notification as its status followed by the shape's size, so tests can
        /// compare the exact sequence.
        /// </summary>
        private class ShapeObserver : IMvcObserver<TestShape>
        {
            public readonly List<string> Calls = new List<string>();

            public void Update(TestShape observable, MvcObservableStatus status, object details)
            {
                Calls.Add(status + " " + observable.Size);
            }
        }

        /// <summary>
        /// The observer is added before the project is built, so it also receives the creation
        /// notifications. Tests clear its calls before their own steps.
        /// </summary>
        private static MvcContext StartObservedProject(out ShapeObserver observer, out TestPlot plot)
        {
            TestDispatchers.Start();
            var context = new MvcContext(CreateSession());
            observer = new ShapeObserver();
            context.AddObserver(observer);
            CreateProject(context, out plot);
            return context;
        }

        /// <summary>A project under an undo manager with no steps yet; answers the context and the project's circle.</summary>
        private static MvcContext StartUndoableProject(out TestShape circle)
        {
            TestDispatchers.Start();
            var context = new MvcContext(CreateSession());
            context.UndoManager = new UndoManager(context.MetaSession);
            CreateProject(context, out var plot);
            circle = plot.Shapes.First();
            // Reset drops the steps recorded while the project was built, so the first undo in a
            // test reverses only that test's change.
            context.UndoManager.Reset();
            return context;
        }

        [Fact]
        public void MvcContext_TellsTheObserverOfSelectUnselectAndUpdate()
        {
            var context = StartObservedProject(out var observer, out var plot);
            var circle = plot.Shapes.First();
            var square = plot.Shapes.Last();
            observer.Calls.Clear();

            context.Select(circle);
            context.Select(square);
            Assert.Equal(2, context.Selected.SelectCount<TestShape>());
            context.UnSelect(circle);
            // A change wrapped in Change is reported as Refresh with the new size, 7.
            circle.Change(() => circle.Size = 7);

            Assert.Equal(new[] { "Select 1.5", "Select 2", "UnSelect 1.5", "Refresh 7" }, observer.Calls);
            Assert.True(context.Visible.Contains(circle));
            Assert.Equal(2, context.Visible.SelectCount<TestShape>());
            // SelectSingle filtered by the plot type gives null until the plot itself is selected.
            // After that it gives the single selected shape, the square.
            Assert.Null(context.Selected.SelectSingle<TestShape>(typeof(TestPlot)));
            context.Select(plot);
            Assert.Same(square, context.Selected.SelectSingle<TestShape>(typeof(TestPlot)));
        }

        [Fact]
        public void MvcContext_DeletedObjectLeavesVisibleAndSelected()
        {
            var context = StartObservedProject(out var observer, out var plot);
            var circle = plot.Shapes.First();
            context.Select(circle);
            observer.Calls.Clear();

            // Deleting a selected shape first unselects it, then reports its removal, and takes it
            // out of the visible set.
            circle.Delete();

            Assert.Equal(new[] { "UnSelect 1.5", "Remove 1.5" }, observer.Calls);
            Assert.False(context.Visible.Contains(circle));
            Assert.True(context.Selected.IsEmpty<TestShape>());
        }

        [Fact]
        public void UndoManager_UndoesAndRedoesAChangeOfAColumn()
        {
            var context = StartUndoableProject(out var circle);

            // BeginProcess and EndProcess bracket the change as one process. Undo restores 1.5,
            // and redo brings back 9.
            context.UndoManager.BeginProcess();
            circle.Change(() => circle.Size = 9, MetaUsage.Undo);
            context.UndoManager.EndProcess();

            context.UndoManager.ExecuteUndo();
            Assert.Equal(1.5, circle.Size);
            Assert.True(context.UndoManager.HaveRedo());
            context.UndoManager.ExecuteRedo();
            Assert.Equal(9, circle.Size);
            Assert.True(context.UndoManager.HaveUndo());
        }

        [Fact]
        public void UndoManager_ANewChangeAfterAnUndo_DropsTheRedo()
        {
            var context = StartUndoableProject(out var circle);
            circle.Change(() => circle.Size = 9, MetaUsage.Undo);
            context.UndoManager.ExecuteUndo();

            // A change made after an undo clears the redo list, so the following ExecuteRedo has
            // nothing to apply and the size stays 4.
            circle.Change(() => circle.Size = 4, MetaUsage.Undo);
            Assert.False(context.UndoManager.HaveRedo());
            context.UndoManager.ExecuteRedo();
            Assert.Equal(4, circle.Size);
        }

        [Fact]
        public void UndoManager_UndoesADeletion()
        {
            var context = StartUndoableProject(out var circle);

            // A deletion is recorded too: undoing it makes the circle active and visible again.
            circle.Delete();
            Assert.False(circle.IsActive);
            context.UndoManager.ExecuteUndo();

            Assert.True(circle.IsActive);
            Assert.True(context.Visible.Contains(circle));
        }

        public class TestAdder
        {
            public int Add(int a) => a;

            public int Add(int a, int b) => a + b;
        }

        [Fact]
        public void BindingDestination_InvokeMethod_FindsTheOverloadAfterAShorterOne()
        {
            var source = new BindingContext(new TestAdder()).Source;

            // Two arguments must reach the two-parameter Add even though a shorter overload with
            // the same name exists: 2 + 3 gives 5.
            Assert.True(source.InvokeMethod("Add", new object[] { 2, 3 }, out var result));
            Assert.Equal(5, result);
        }

        public class TestPlotCommand : MvcCommand
        {
            /// <summary>
            /// Counts Register calls across the whole process, so the test compares against the
            /// value read before registering.
            /// </summary>
            public static int Registered;

            public TestPlotCommand(string key) : base(key)
            {
            }

            /// <summary>
            /// Called by RegisterCommands. Adds two commands that both report the Plot category.
            /// </summary>
            public static void Register(MvcCommandSet commandSet)
            {
                Registered++;
                commandSet.Add(new TestPlotCommand("CmdPlotNew"));
                commandSet.Add(new TestPlotCommand("CmdPlotDelete"));
            }

            public override string Category => "Plot";

            // where the command ran: its thread and the dispatcher's task id there
            public Thread ExecutedOn { get; private set; }

            public int ExecutedInTask { get; private set; }

            protected override void DoExecute()
            {
                ExecutedInTask = Dispatcher.CurrentTaskId;
                ExecutedOn = Thread.CurrentThread;
            }
        }

        [Fact]
        public void MvcCommandSet_RegisterCommands_CallsRegister_AndFindsByCategoryAndKey()
        {
            var commands = new MvcCommandSet();
            var before = TestPlotCommand.Registered;

            // Scanning the assembly calls Register exactly once. Commands are then looked up by
            // category and key, and an unknown key gives false.
            commands.RegisterCommands(typeof(TestPlotCommand).Assembly);

            Assert.Equal(before + 1, TestPlotCommand.Registered);
            Assert.True(commands.TryFindCommand("Plot", "CmdPlotDelete", out var command));
            Assert.Equal("CmdPlotDelete", command.Key);
            Assert.False(commands.TryFindCommand("Plot", "CmdPlotOpen"));
            // Indexing by category and key yields exactly one command. Indexing by category alone
            // yields both.
            Assert.Single(commands["Plot", "CmdPlotNew"]);
            Assert.Equal(2, commands["Plot"].Count());
        }

        [Fact]
        public void MvcCommand_Execute_RunsOnTheWorkDispatcher()
        {
            TestDispatchers.Start();
            var commands = new MvcCommandSet();
            TestPlotCommand.Register(commands);
            var command = (TestPlotCommand)commands["Plot"]["CmdPlotNew"];

            command.Execute();

            // Execute only queues the command. Pumping until it has run shows it ran on another
            // thread, inside the work dispatcher's executing task.
            Assert.True(TestDispatchers.PumpUntil(() => command.ExecutedOn != null));
            Assert.NotSame(Thread.CurrentThread, command.ExecutedOn);
            Assert.Equal(WorkDispatcher.GetInstance().ExecutingTaskId, command.ExecutedInTask);
        }

        [Fact]
        public void XmlConfig_WritesASettingsFile_AndReadsItBack() => WithSettingsFile(fileName =>
        {
            // A ReadWrite config for user tester writes a section value and a top-level int. A new
            // instance on the same file reads both back.
            var config = new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.ReadWrite);
            config.GetSection("Main Window").WriteValue("Bounds", "10,20,300,400");
            config.WriteValue("Rating", 4);

            var reread = new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.ReadWrite);
            Assert.Equal("10,20,300,400", reread.GetSection("Main Window").ReadStringValue("Bounds"));
            Assert.Equal(4, reread.ReadIntValue("Rating"));
            // Another user name does not see tester's values, and a read-only config throws when
            // written to.
            Assert.Null(new XmlConfig(fileName, "other", ConfigScope.User, ConfigPermission.Read).ReadValue("Rating"));
            Assert.Throws<ConfigPermissionException>(() =>
                new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.Read).WriteValue("Rating", 5));
        });

        /// <summary>
        /// Runs a test against a settings path in a fresh temporary folder and deletes the folder
        /// afterwards, even when the test fails.
        /// </summary>
        private static void WithSettingsFile(Action<string> test)
        {
            var folder = Path.Combine(Path.GetTempPath(), "alvefen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                test(Path.Combine(folder, "Settings.config"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void XmlConfig_ReadingAMissingValue_MovesOnlyALegacyValue_AndOnlyWhenWritable() => WithSettingsFile(fileName =>
        {
            // An in-memory legacy config that holds Bounds but not Rating.
            var legacy = new MockConfig("tester", ConfigScope.User, ConfigPermission.ReadWrite);
            legacy.WriteValue("Bounds", "10,20,300,400");

            // A value missing from both the file and the legacy config reads as the default, 7.
            // Bounds is still found in the legacy config through a read-only file config.
            Assert.Equal(7, new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.ReadWrite, legacy).ReadIntValue("Rating", 7));
            Assert.Equal("10,20,300,400", new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.Read, legacy).ReadValue("Bounds"));

            // The file afterwards holds neither value. Rating was never written, and Bounds was
            // not moved because that config was read-only.
            var file = new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.Read);
            Assert.Null(file.ReadValue("Rating"));
            Assert.Null(file.ReadValue("Bounds"));
        });

        [Fact]
        public void XmlConfig_ANullWritten_ReadsBackAsTheDefault() => WithSettingsFile(fileName =>
        {
            var config = new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.ReadWrite);
            config.WriteValue("Rating", null);

            // A written null reads back as the caller's default, 3, rather than failing.
            Assert.Equal(3, config.ReadIntValue("Rating", 3));
        });

        [Fact]
        public void XmlConfig_ASectionChangedToAnotherScope_WritesToThatSectionInTheSameFile() => WithSettingsFile(fileName =>
        {
            var config = new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.ReadWrite);
            config.WriteValue("Rating", 4);

            ((IConfig)config.GetSection("Activation")).ChangeTo(ConfigScope.Global, ConfigPermission.ReadWrite).WriteValue("RandomKey", "ABC");

            // The section switched to Global scope wrote to the same file. A Global config reads
            // it back, and switching that config to User finds the user's Rating of 4.
            var reread = new XmlConfig(fileName, "tester", ConfigScope.Global, ConfigPermission.Read);
            Assert.Equal("ABC", reread.GetSection("Activation").ReadValue("RandomKey"));
            Assert.Equal(4, reread.ChangeTo(ConfigScope.User, ConfigPermission.Read).ReadIntValue("Rating"));
        });

        [Fact]
        public void XmlConfig_DeletingTheLastMovedValueOfASection_KeepsTheLegacyValuesNotYetMoved() => WithSettingsFile(fileName =>
        {
            var legacy = new MockConfig("tester", ConfigScope.User, ConfigPermission.ReadWrite);
            legacy.GetSection("Recent").WriteValue("Document1", "a.zmp");
            legacy.GetSection("Recent").WriteValue("Document2", "b.zmp");
            // Reading Document1 through the writable file config moves it from the legacy section.
            var section = new XmlConfig(fileName, "tester", ConfigScope.User, ConfigPermission.ReadWrite, legacy).GetSection("Recent");
            Assert.Equal("a.zmp", section.ReadValue("Document1"));

            section.DeleteValue("Document1");

            // Deleting the moved value must not lose Document2, which is still only in the legacy
            // config.
            Assert.Equal("b.zmp", legacy.GetSection("Recent").ReadValue("Document2"));
        });

        [Fact]
        public void Dispatchers_RunInvokedWork_WhenStartedAndPumped()
        {
            TestDispatchers.Start();
            var ranOnWorker = false;
            var ranOnUI = false;

            WorkDispatcher.GetInstance().Invoke(() =>
            {
                // Inside invoked work, the current task id equals the work dispatcher's executing
                // task id. The nested UI invoke only runs when the test pumps.
                ranOnWorker = WorkDispatcher.GetInstance().ExecutingTaskId == Dispatcher.CurrentTaskId;
                UIDispatcher.GetInstance().Invoke(() => ranOnUI = true);
            });

            Assert.True(TestDispatchers.PumpUntil(() => ranOnUI));
            Assert.True(ranOnWorker);
        }

        [Fact]
        public void Dispatcher_Synchronize_AnswersTheResult_WhenAPassIsAlreadyPastItsQueue()
        {
            TestDispatchers.Start();
            var work = WorkDispatcher.GetInstance();
            var passStarted = false;
            // a silent action runs after the work queue: the pass holds until the synchronized action is queued
            work.InvokeSilent(() =>
            {
                passStarted = true;
                // Holds this pass until Synchronize below has queued its action, and then 50 ms
                // more, so the action is queued while the pass is already past its queue.
                while (!work.IsPending)
                    Dispatcher.Sleep(1);
                Dispatcher.Sleep(50);
            });
            // The test waits for the silent action to begin before calling Synchronize.
            while (!passStarted)
                Dispatcher.Sleep(1);

            // Synchronize must still return the action's result, 42.
            Assert.Equal(42, work.Synchronize(() => 42));
        }

        [Fact]
        public void Dispatchers_AWorkTaskWithTheNumberOfTheUIThread_StillInvokesTheUI()
        {
            // Task ids and thread ids are separate counters: a task may carry the number of the UI thread.
            int uiThread = 0, taskId = 0;
            bool? invokeRequired = null;
            // This thread takes over as the UI dispatcher's current task. It then creates tasks
            // until one's id is no longer below the thread's managed id, and the assertion
            // requires the two to be equal.
            var thread = new Thread(() =>
            {
                UIDispatcher.GetInstance().StartCurrentTask();
                uiThread = Thread.CurrentThread.ManagedThreadId;
                Task task;
                do
                    task = new Task(() => invokeRequired = UIDispatcher.GetInstance().InvokeRequired);
                while (task.Id < uiThread);
                taskId = task.Id;
                // The task runs synchronously on this thread, and inside it InvokeRequired must be
                // true: a task id equal to the UI thread's number is not taken for the UI.
                task.RunSynchronously(TaskScheduler.Default);
            });
            thread.Start();
            thread.Join();
            TestDispatchers.Start();

            Assert.Equal(uiThread, taskId);
            Assert.True(invokeRequired);
        }
    }
}
