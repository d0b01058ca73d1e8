using System;
using System.IO;
using System.Threading.Tasks;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence.Config;
using AlveFen.FFrx.Threading;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The application controller: one instance per process, created by the product's own controller
    /// (ZmtAppController, CMatAppController) and started by the host with its <see cref="UIMediator"/> set.
    /// </summary>
    public abstract class AppController
    {
        /// <summary>
        /// Null until a product's controller is assigned; GetInstance throws while it is null, so
        /// code that may run earlier checks IsInstanceAssigned first.
        /// </summary>
        protected static AppController instance;

        private IConfigSection configuration;

        private StreamWriter logWriter;

        protected AppController()
        {
            // MetaSession comes first: MvcContext and UndoManager take it, and the command set
            // then takes the context.
            MetaSession = new MetaSession();
            MvcContext = new MvcContext(MetaSession) { UndoManager = new UndoManager(MetaSession) };
            Commands = new MvcCommandSet(MvcContext);
        }

        public static AppController GetInstance()
        {
            if (instance == null)
                throw new InvalidOperationException("No AppController assigned!");
            return instance;
        }

        public static bool IsInstanceAssigned()
        {
            return instance != null;
        }

        public string AppName { get; protected set; }

        /// <summary>Prefix of the product's class names, e.g. "Zmt".</summary>
        public string AppPrefix { get; protected set; }

        public string AppFileExtension { get; protected set; }

        public Version AppFileVersion { get; protected set; }

        /// <summary>
        /// GetType() is the product's concrete controller, so this is the product assembly's
        /// version, not this library's.
        /// </summary>
        public Version AppVersion => GetType().Assembly.GetName().Version;

        public string AppVersionForDisplay => AppVersion.ToString(3);

        public string AppFullName => AppName + " " + AppVersionForDisplay;

        /// <summary>The vendor's web site: the base address of the product service.</summary>
        public string Homepage => ProductService.BaseAddress;

        public MetaSession MetaSession { get; private set; }

        public MvcContext MvcContext { get; private set; }

        public MvcCommandSet Commands { get; private set; }

        public IUIMediator UIMediator { get; set; }

        /// <summary>
        /// Created on first read and then cached, so UIMediator and AppName must be set before
        /// anything reads the configuration.
        /// </summary>
        public IConfigSection Configuration =>
            configuration ?? (configuration = UIMediator.CreateConfig(AppName, ConfigScope.User, ConfigPermission.ReadWrite));

        public AppActivation Activation { get; protected set; }

        public bool DebugMode { get; set; }

        protected abstract string PrivateKey { get; }

        /// <summary>
        /// Strips the product prefix and the suffix of a type name: "ZmtPlotObjectCommand" gives "PlotObject".
        /// </summary>
        public string CleanName(string typeName, string suffix)
        {
            // Ordinal and case-sensitive; a name without the prefix or suffix is returned with
            // that part unchanged, and an empty prefix or suffix skips its step.
            if (!string.IsNullOrEmpty(AppPrefix) && typeName.StartsWith(AppPrefix, StringComparison.Ordinal))
                typeName = typeName.Substring(AppPrefix.Length);
            if (!string.IsNullOrEmpty(suffix) && typeName.EndsWith(suffix, StringComparison.Ordinal))
                typeName = typeName.Substring(0, typeName.Length - suffix.Length);
            return typeName;
        }

        public void StartBackgroundJob(Action job, bool longRunning, Action<Exception> onException = null)
        {
            // With no onException the filter is false and the exception stays inside the task,
            // which is not returned and so never awaited by the caller.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    job();
                }
                catch (Exception ex) when (onException != null)
                {
                    onException(ex);
                }
            }, longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None);
        }

        public ILogger CreateLogger(object owner)
        {
            var fileName = Path.Combine(OpenApplicationDataFolder(), AppName + ".log");
            // Opened in append mode with AutoFlush off, so lines stay buffered until a logger
            // flushes or Shutdown disposes the writer.
            var writer = logWriter ?? (logWriter = new StreamWriter(fileName, true) { AutoFlush = false });   // one writer for every logger of the file
            return new Logger(owner.GetType().Namespace, writer.WriteLine, writer.Flush);
        }

        /// <summary>The folder of the application's data (settings, log), created when missing.</summary>
        public string OpenApplicationDataFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
            // CreateDirectory does nothing when the folder exists, so every call may make it.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Sets the product's identity and activation (in the product's override), then registers the
        /// entities of this library and the entities and commands of the product's own assembly.
        /// </summary>
        protected virtual void Initialize()
        {
            MetaSession.RegisterEntities(typeof(AppController).Assembly);
            // Skipped when the product's controller lives in this library, so the same assembly is
            // not registered twice.
            if (GetType().Assembly != typeof(AppController).Assembly)
                MetaSession.RegisterEntities(GetType().Assembly);
            Commands.RegisterCommands(GetType().Assembly);
        }

        public virtual void Startup()
        {
            Initialize();
        }

        /// <summary>Called once the start has passed the licence gate (the splash screen).</summary>
        public virtual void AfterStartup()
        {
        }

        public virtual bool CanShutdown()
        {
            return true;
        }

        public virtual void Shutdown()
        {
            // Disposing flushes the shared log; a logger that writes after this gets
            // ObjectDisposedException from the writer.
            logWriter?.Dispose();
            WorkDispatcher.GetInstance().Stop();
            UIDispatcher.GetInstance().Stop();
        }

        /// <summary>Handles the arguments of a start; the product opens its documents. True if one was handled.</summary>
        public virtual bool ExecuteCommandLineArgs(string[] args)
        {
            return false;
        }
    }
}
