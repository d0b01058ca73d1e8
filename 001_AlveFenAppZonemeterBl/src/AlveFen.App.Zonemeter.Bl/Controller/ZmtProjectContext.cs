/*
 * Holds one open Zonemeter project and its document life cycle: create, open with format upgrades,
 * save, select and close. Static members enumerate and act on all contexts currently visible in
 * the application's deploy context. As an observer of the project, its plot layers, plot objects
 * and calculations, it keeps selection consistent. Selecting the project fills in its first plot
 * and layer and deselects other projects, and selecting layers or plot objects pulls the matching
 * calculations along. Show must register a project before Select, UnSelect or Hide, because
 * EnsureProject throws if the project is not visible. Saving is refused while the activation is an
 * evaluation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Persistence.Xml;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Persistence;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.Common.Geometry;
using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.Controller.Updates;

namespace AlveFen.App.Zonemeter.Controller
{
    public class ZmtProjectContext : MvcContext,
        IMvcObserver<ZmtProject>,
        IMvcObserver<ZmtPlotLayer>,
        IMvcObserver<ZmtPlotObject>,
        IMvcObserver<ZmtCalculation>
    {
        /// <summary>
        /// Every save path checks this first; in evaluation mode the user sees the notice and
        /// nothing is written.
        /// </summary>
        static public bool PermitSaveToFile()
        {
            var activation = AppController.GetInstance().Activation;
            if (activation.IsEvaluation)
            {
                activation.ShowMessageNoEvaluationFeature();
                return false;
            }
            return true;
        }
        static public void SaveAll()
        {
            if (!PermitSaveToFile()) { return; }
            // Only contexts with unsaved changes are saved; Save(true) lets a never-saved project
            // ask for a file name.
            foreach (ZmtProjectContext pc in ProjectContexts.Where((ZmtProjectContext ct) => ct.HaveChanges))
                pc.Save(true);
        }
        static public bool CloseAll()
        {
            // ToList takes a snapshot because Close hides contexts while the loop runs; the loop
            // stops at the first cancelled close and leaves the remaining contexts open.
            foreach (ZmtProjectContext pc in ProjectContexts.ToList<ZmtProjectContext>())
            {
                if (!pc.Close()) { return false; }
            }
            return true;
        }


        /// <summary>
        /// The format written into every saved file; a loaded file recording a different format
        /// counts as changed in HaveChanges.
        /// </summary>
        private static readonly XDocumentEx.FFEFormat expectedFileFormat = new XDocumentEx.FFEFormat(ZmtAppController.GetInstance().AppFileExtension, ZmtAppController.GetInstance().AppFileVersion);

        /// <summary>
        /// Read from an opened file and set to the expected format after saving; New does not
        /// assign it.
        /// </summary>
        private XDocumentEx.FFEFormat fileFormat;

        public ZmtPlotMode PlotMode {get;set;}

        public ZmtProjectContext()
            : base(ZmtAppController.GetInstance().MetaSession)
        {
            XmlSession = new XmlSession(MetaSession);
            UndoManager = new UndoManager(MetaSession);
            base.AddObserver(this);
        }
        void IMvcObserver<ZmtProject>.Update(ZmtProject observable, MvcObservableStatus status, object details)
        {
            // Ignores notifications about any project other than this context's own.
            if (observable != Project) { return; }
            switch (status)
            {
                case MvcObservableStatus.Select:
                    DeployContext.Select(this);
                    // When no plot is selected under the project, the first plot and its first
                    // layer are selected, so selecting a project never leaves the plot selection
                    // empty if a plot exists.
                    if (Selected.SelectCount<ZmtPlot>(typeof(ZmtProject)) == 0)
                    {
                        ZmtPlot plot = Project.Plots.FirstOrDefault();
                        if (plot != null)
                        {
                            this.Select(plot);
                            ZmtPlotLayer layer = plot.Layers.FirstOrDefault();
                            if (layer != null)
                            {
                                this.Select(layer);
                            }
                        }
                    }
                    break;
                case MvcObservableStatus.UnSelect:
                    DeployContext.UnSelect(this);
                    break;
                // Other statuses return before the command context is touched.
                default:
                    return;
            }
            // Commands then target whichever single project context is selected in the deploy
            // context.
            Commands.Context = DeployContext.Selected.SelectSingle<ZmtProjectContext>();
        }
        void IMvcObserver<ZmtPlotLayer>.Update(ZmtPlotLayer observable, MvcObservableStatus status, object details)
        {
            // The work runs through the UI dispatcher, passing true as the second argument only
            // for Select and UnSelect.
            UIDispatcher.GetInstance().Invoke(new Action(() =>
                {
                    ZmtPlotObject plotObject = Selected.SelectSingle<ZmtPlotObject>();
                    if (plotObject != null)
                    {
                        observable.CalculationByPlotObject(plotObject);
                    }
                    foreach (var calculation in observable.Calculations)
                    {
                        switch (status)
                        {
                            case MvcObservableStatus.Select:
                                // On layer selection, a calculation is selected only if its
                                // attached object is already selected; on unselection, selected
                                // calculations are dropped.
                                if (Selected.Contains(calculation.AttachedObject))
                                {
                                    this.Select(calculation, false);
                                }
                                break;
                            case MvcObservableStatus.UnSelect:
                                if (Selected.Contains(calculation))
                                {
                                    this.UnSelect(calculation);
                                }
                                break;
                        }
                    }
                }),
                status == MvcObservableStatus.Select || status == MvcObservableStatus.UnSelect);
        }
        void IMvcObserver<ZmtPlotObject>.Update(ZmtPlotObject observable, MvcObservableStatus status, object details)
        {
            // Only layers that are currently selected are affected; for each one, the calculation
            // for this plot object is refreshed, selected or deselected together with it.
            foreach (ZmtPlotLayer layer in observable.ParentPlot.Layers)
            {
                if (!Selected.Contains(layer)) { continue; }
                var calculation = layer.CalculationByPlotObject(observable);
                switch (status)
                {
                    case MvcObservableStatus.Refresh:
                        this.UpdateObservers(calculation, status, details);
                        break;
                    case MvcObservableStatus.Select:
                        this.Select(calculation, false);
                        break;
                    case MvcObservableStatus.UnSelect:
                        if (Selected.Contains(calculation))
                        {
                            this.UnSelect(calculation);
                        }
                        break;
                }
            }
        }
        void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable, MvcObservableStatus status, object details)
        {
            switch (status)
            {
                case MvcObservableStatus.Select:
                    // Selecting a calculation pulls its layer and its attached plot object into
                    // the selection.
                    this.Select(observable.ParentLayer);
                    this.Select(observable.AttachedObject);
                    break;
            }
        }
        

        static public IEnumerable<ZmtProjectContext> ProjectContexts
        {
            get { return ZmtAppController.GetInstance().DeployContext.Visible.Select<ZmtProjectContext>(); }
        }
        static public ZmtProjectContext SelectedProjectContext
        {
            // Among the visible contexts, this picks the one whose own selection contains its
            // project.
            get { return ProjectContexts.Where((ZmtProjectContext ct) => ct.Selected.Contains(ct.Project)).SingleOrEverDefault(); }
        }
        public bool IsActive
        {
            get { return Project != null && Visible.Contains(Project); }
        }
        public bool HaveChanges
        {
            // Counts as changed only while the project is active and either the loaded format
            // differs from the expected one or the meta session reports undoable changes.
            get { return IsActive && (!expectedFileFormat.Compare(fileFormat) || MetaSession.HaveChanges(Project, MetaUsage.Undo)); }
        }
        public ZmtProject Project { get; private set; }
        public string FilePath { get; private set; }
        public string FileName
        {
            get
            {
                string fileName = Path.GetFileName(FilePath);
                // An unsaved project is named from newnumber; for example, the third project
                // created in the session shows as "new 3".
                if (string.IsNullOrEmpty(fileName)) { fileName = "new " + newnumber; }
                return fileName;
            }
        }
        /// <summary>
        /// Counts New calls across all contexts; newnumber keeps the value this context received.
        /// </summary>
        private static int newcount = 0;
        private int newnumber;
        public IEnumerable<ZmtProjectContext> ElseProjectContexts
        {
            get { return ProjectContexts.Where((ZmtProjectContext ct) => ct != this); }
        }
        private XmlSession XmlSession { get; set; }
        private MvcContext DeployContext { get { return ZmtAppController.GetInstance().DeployContext; } }
        private MvcCommandSet Commands { get { return ZmtAppController.GetInstance().Commands; } }
        private IUIMediator UIMediator { get { return AppController.GetInstance().UIMediator; } }

        public void New()
        {
            // An existing project must close first, and a cancelled close aborts New.
            if (Project != null && !Close()) { return; }
            newnumber = ++newcount;
            Project = MetaSession.CreateInstance<ZmtProject>(this);
            Show();
            Project.Insert();
            // A new project starts with one plot that holds one layer.
            var plot = MetaSession.InsertReferenceInstance<ZmtPlot>(Project, null, -1, "");
            MetaSession.InsertReferenceInstance<ZmtPlotLayer>(plot, null, -1, "");
            UndoManager.Reset();  // a new document has no history
            Select();
        }
        public void OpenFromFile(string filePath)
        {
            using (new ProgressExecution("Progress_DocumentOpen", new string[] { filePath }) )
            using (new BenchmarkExecution(this, ".OpenFromFile(" + filePath + ")"))
            {
                // If the file is already open in any context, that context is selected instead of
                // loading a second copy.
                foreach (ZmtProjectContext pc in ProjectContexts)
                {
                    if (pc.FilePath == filePath)
                    {
                        pc.Select();
                        return;
                    }
                }
                // The close happens only after the duplicate check, so reopening an already open
                // file keeps this context's project.
                if (Project != null && !Close()) { return; }
                XDocument fileContent = XDocument.Load(filePath);
                // When Evaluate rejects the file, nothing is assigned and the context stays
                // without a project.
                if (fileContent.Evaluate(filePath, expectedFileFormat))
                {
                    // ExecuteAll updates the document by reference toward the expected version and
                    // reports whether anything changed; the format is read only after these
                    // updates.
                    var hadChanges = ZmtFileUpdate.ExecuteAll(ref fileContent, expectedFileFormat.FileVersion);
                    fileContent.TryReadFFEFormat(out fileFormat);
                    Project = XmlSession.Deserialize<ZmtProject>(fileContent, this);
                    FilePath = filePath;
                    RecentDocuments.GetInstance().Add(FilePath);
                    Show();
                    Select();
                    // An updated file is written back at once through Save, which keeps its path
                    // when that path is allowed.
                    if (hadChanges) { Save(); };
                }
            }
        }
        public bool OpenFromFile()
        {
            using (new BenchmarkExecution(this, ".OpenFromFile()"))
            {
                string filePath;
                if (UIMediator.OpenFile(AppController.GetInstance().AppName + " Project", ZmtAppController.GetInstance().AppFileExtension, out filePath))
                {
                    OpenFromFile(filePath);
                    return true;
                }
                return false;
            }
        }
        public void SaveToFile(string fileName)
        {
            if (!PermitSaveToFile()) { return; }
            // Checked before writing, so only a file that did not exist yet is added to the recent
            // list.
            var newFile = !File.Exists(fileName);
            EnsureProject(false);
            XDocument fileContent = new XDocument();
            fileContent.WriteXmlDeclaration();
            fileContent.WriteFFEFormat(expectedFileFormat) ;
            XmlSession.Serialize(fileContent, Project);
            // FileMode.Create replaces an existing file.
            using (var outStream = new FileStream(fileName, FileMode.Create)) { fileContent.Save(outStream); }
            // After writing, the stored format equals the expected one, so it no longer counts
            // toward HaveChanges.
            fileFormat = expectedFileFormat;
            FilePath = fileName;
            UpdateObservers(Project, MvcObservableStatus.Refresh);
            if (newFile)
            {
                RecentDocuments.GetInstance().Add(FilePath);
            }
        }
        public bool CanSaveToFile(string filePath)
        {
            // Paths under the application's own folder are refused, so Save falls back to the save
            // dialog for them.
            return !filePath.StartsWith(AppController.GetInstance().UIMediator.ApplicationPath);
        }
        public bool SaveToFile(bool tryexisting = false)
        {
            if (!PermitSaveToFile()) { return false; }
            // Without tryexisting, or with no stored path, the user picks a file; cancelling the
            // dialog returns false and writes nothing.
            string filePath = tryexisting ? FilePath : "";
            if (string.IsNullOrEmpty(filePath) && !UIMediator.SaveFile(AppController.GetInstance().AppName + " Project", ZmtAppController.GetInstance().AppFileExtension, out filePath))
            {
                return false;
            }
            SaveToFile(filePath);
            return true;
        }
        public void Save(bool allownewfile = false)
        {
            if (!PermitSaveToFile()) { return; }
            // Without allownewfile, a stored path is required, otherwise an exception is thrown.
            if (!allownewfile && string.IsNullOrEmpty(FilePath)) { throw new InvalidOperationException("Unknown Filename!"); }
            // Saves in place when the stored path exists and is allowed; otherwise the save dialog
            // is shown.
            SaveToFile(!string.IsNullOrEmpty(FilePath) && CanSaveToFile(FilePath));
        }

        public void Select(bool dispatch = true)
        {
            // By default Select reposts itself through the UI dispatcher with dispatch false, so
            // the actual selection runs there.
            if (dispatch)
            {
                UIDispatcher.GetInstance().Invoke(new Action(() => { Select(false); }));
                return;
            }
            EnsureProject();
            this.Select(Project);
            // Selecting one project deselects every other project context.
            UnSelectElse();
        }
        public void UnSelect()
        {
            EnsureProject();
            this.UnSelect(Project);
        }
        public void Show()
        {
            EnsureProject(false);
            DeployContext.UpdateObservers(this, MvcObservableStatus.Add);
            this.ProvideObservers(Project, MvcObservableStatus.Add);
        }
        public void Hide()
        {
            EnsureProject();
            this.UpdateObservers(Project, MvcObservableStatus.Remove);
            DeployContext.UpdateObservers(this, MvcObservableStatus.Remove);
        }
        /// <summary>
        /// A true confirmation means save first, and a failed or cancelled save stops the close; a
        /// cancel answer also keeps the project open without hiding it.
        /// </summary>
        public bool Close()
        {
            if (HaveChanges)
            {
                bool cancel;
                if (UIMediator.ConfirmMessage(
                        UIMediator.GetResourceString("Label_CmdDocumentSave", ""),
                        string.Format(UIMediator.GetResourceString("Message_Document_Save", ""), FileName),
                        out cancel,
                        MessageType.Confirmation))
                {
                    if (!SaveToFile(true)) { return false; }
                }
                if (cancel) { return false; }
            }
            this.Hide();
            // Clearing Project and FilePath lets this context be reused by New or OpenFromFile.
            Project = null;
            FilePath = "";
            return true;
        }

        /// <summary>
        /// Passing false allows a project that is loaded but not yet shown, as Show and SaveToFile
        /// need.
        /// </summary>
        private void EnsureProject(bool visible = true)
        {
            if (Project == null) { throw new InvalidOperationException("No Project is loaded!"); }
            if (visible && !Visible.Contains(Project)) { throw new InvalidOperationException("No Project is visible!"); }
        }
        /// <summary>
        /// Selects the first other context and returns it, or returns null when this is the only
        /// visible context.
        /// </summary>
        private ZmtProjectContext SelectFirstElse()
        {
            foreach (var pc in ElseProjectContexts)
            {
                pc.Select();
                return pc;
            }
            return null;
        }
        private void UnSelectElse()
        {
            foreach (var pc in ElseProjectContexts) { pc.UnSelect(); }
        }
    }
}
