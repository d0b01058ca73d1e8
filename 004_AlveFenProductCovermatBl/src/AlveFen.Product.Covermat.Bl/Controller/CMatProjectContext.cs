/*
 * Manages one open project document: it creates it, loads it from XML, saves it and closes it, and
 * shows or selects it inside the application's deploy context. Because the constructor registers
 * the instance as its own observer, select and unselect notifications on its project, layers, plot
 * objects and coverings reach the four Update handlers, which spread the selection to related
 * objects. Show must run before Select, since Select requires the project to be visible.
 * HaveChanges is cached and recomputed only after observer notifications advance
 * UpdateObserverTicks. Static members walk all visible contexts for save-all, close-all and
 * finding the selected one.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Threading;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Persistence.Xml;
using AlveFen.Common.Persistence.Xml;
using AlveFen.Common.Mvc;
using AlveFen.Common.App;

using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.ViewModel;
using AlveFen.Product.Covermat.Common;
using AlveFen.Product.Covermat.Controller.Updates;

#endregion

namespace AlveFen.Product.Covermat.Controller
{
  ////////////////////////////////////////////////////////////////////////
  //  CMatProjectContext
  ////////////////////////////////////////////////////////////////////////

  public class CMatProjectContext :
    MvcContext,
    IMvcObserver<CMatProject>,
    IMvcObserver<CMatPlotLayer>,
    IMvcObserver<CMatPlotObject>,
    IMvcObserver<CMatCovering>
  {
    /// <summary>
    /// Uses the application controller's meta session; the XML session and undo manager are built
    /// over it. Adding itself as observer routes its own notifications to the Update handlers
    /// below.
    /// </summary>
    public CMatProjectContext() : base(CMatAppController.GetInstance().MetaSession, true, true)
    {
      this.XmlSession = new XmlSession(this.MetaSession);
      this.UndoManager = new UndoManager(this.MetaSession);

      this.PlotMode = CMatPlotMode.None;

      this.AddObserver(this);
    }

    #region IMvcObserver<CMatProject>

    void IMvcObserver<CMatProject>.Update(CMatProject observable, MvcObservableStatus status, object details)
    {
      // Notifications about any project other than this context's own are ignored.
      if (observable != this.Project)
        return;

      switch (status)
      {
        case MvcObservableStatus.Select:
          // Selecting the project also selects this context in the deploy context; unselecting it
          // does the reverse.
          this.DeployContext.Select(this, true);

          // SelectDelayedFirstPlot
          if (this.Selected.SelectCount<CMatPlot>(typeof(CMatProject)) == 0)
          {
            // Only when no plot under the project is selected yet, the first plot and its first
            // layer get selected; an empty project selects nothing.
            var plot = this.Project.Plots.FirstOrDefault();
            if (plot != null)
            {
              this.Select(plot);
            
              var layer = plot.Layers.FirstOrDefault();
              if (layer != null)
                this.Select(layer);
            }
          }

          break;


        case MvcObservableStatus.UnSelect:
          this.DeployContext.UnSelect(this);
          break;
      }
    }

    #endregion
    #region IMvcObserver<CMatPlotLayer>

    void IMvcObserver<CMatPlotLayer>.Update(CMatPlotLayer observable, MvcObservableStatus status, object details)
    {
      // When a layer is selected, each of its coverings whose attached object is already selected
      // joins the selection; when the layer is unselected, its selected coverings are unselected
      // with it.
      foreach (var covering in observable.Coverings)
      {
        switch (status)
        {
          case MvcObservableStatus.Select: // select, when attached object is selected
            if (this.Selected.Contains(covering.AttachedObject))
              this.Select(covering, false);
            break;


          case MvcObservableStatus.UnSelect: // unselect, when selected
            if (this.Selected.Contains(covering))
              this.UnSelect(covering);
            break;
        }
      }
    }

    #endregion
    #region IMvcObserver<CMatPlotObject>

    void IMvcObserver<CMatPlotObject>.Update(CMatPlotObject observable, MvcObservableStatus status, object details)
    {
      // Only currently selected layers of the object's plot count; in each, the covering for this
      // plot object, if any, follows the object's refresh, select or unselect.
      foreach (var layer in observable.ParentPlot.Layers)
        if (this.Selected.Contains(layer))
        {
          var covering = layer.CoveringByPlotObject(observable);
          if (covering != null) // considers temporary covering
            switch (status)
            {
              case MvcObservableStatus.Refresh:
                this.UpdateObservers(covering, status, details);
                break;

              case MvcObservableStatus.Select:
                this.Select(covering, false);
                break;

              case MvcObservableStatus.UnSelect: // unselect, when selected
                if (this.Selected.Contains(covering))
                  this.UnSelect(covering);
                break;
            }
        }
    }

    #endregion
    #region IMvcObserver<CMatCovering>

    void IMvcObserver<CMatCovering>.Update(CMatCovering observable, MvcObservableStatus status, object details)
    {
      switch (status)
      {
        case MvcObservableStatus.Select:
          {
            // Selecting a covering pulls in its layer and attached object as well.
            this.Select(observable.ParentLayer);
            this.Select(observable.AttachedObject);

            // For a flooring, the first partition is selected only when it has partitions and none
            // of this flooring's partitions is selected yet.
            if (observable is CMatFlooring flooring)
              if (this.Selected.Select<CMatFlooringPartition>().Where(p => p.ParentFlooring == observable).IsEmpty() &&
                !flooring.Partitions.IsEmpty())
                this.Select(flooring.Partitions.First(), false);
          }
          break;
      }
    }

    #endregion

    #region Context

    // command categories of the plot's objects and vertices
    public const string PlotObject = "PlotObject";
    public const string PlotPolygonVertex = "PlotPolygonVertex";

    public static IEnumerable<CMatProjectContext> ProjectContexts
    {
      get
      {
        // Every project context currently visible in the application's deploy context.
        return CMatAppController.GetInstance().DeployContext.Visible.Select<CMatProjectContext>();
      }
    }

    public static CMatProjectContext SelectedProjectContext
    {
      get
      {
        // The context whose selection contains its own project.
        return ProjectContexts.Where(ct => ct.Selected.Contains(ct.Project)).SingleOrEverDefault();
      }
    }

    #endregion
    #region Mode

    public CMatPlotMode PlotMode { get; set; }

    #endregion
    #region IsActive/HaveChanges/Fileinfo

    public bool IsActive
    {
      get
      {
        // True only while a project is loaded and visible in this context.
        return this.Project != null && this.Visible.Contains(this.Project);
      }
    }

    public bool HaveChanges
    {
      get
      {
        // check update in (dirty)metasession
        if (this.lastUpdateObserverTicks != this.UpdateObserverTicks)
        {
          // Recomputed only when the ticks moved since the last read. A project counts as changed
          // when the recorded file format does not compare equal to the expected one, or when the
          // meta session reports undo-relevant changes.
          this.haveChanges = this.IsActive &&
            (!expectedFileFormat.Compare(this.fileFormat) || this.MetaSession.HaveChanges(this.Project, MetaUsage.Undo));
          this.lastUpdateObserverTicks = this.UpdateObserverTicks;
        }

        return this.haveChanges;
      }
    }

    public CMatProject Project { get; private set; }
    public string FilePath { get; private set; }
    public string FileName
    {
      get
      {
        // A project that was never saved has no path and shows its generated "new N" name instead.
        if (String.IsNullOrEmpty(this.FilePath))
          return this.alternativeFileName;

        return Path.GetFileName(this.FilePath);
      }
    }

    public IEnumerable<CMatProjectContext> ElseProjectContexts
    {
      get
      {
        return ProjectContexts.Where(ct => ct != this);
      }
    }

    #endregion

    #region Attributes and Aspects

    private MvcContext DeployContext
    {
      get
      {
        return CMatAppController.GetInstance().DeployContext;
      }
    }

    private XmlSession XmlSession { get; set; }

    private IUIMediator UIMediator
    {
      get
      {
        return CMatAppController.GetInstance().UIMediator;
      }
    }

    #endregion
    #region File

    /// <summary>
    /// Extension and version this application writes; opened files are evaluated against it and
    /// saved files carry it.
    /// </summary>
    private static readonly XDocumentEx.FFEFormat expectedFileFormat =
      new XDocumentEx.FFEFormat(CMatAppController.GetInstance().AppFileExtension, CMatAppController.GetInstance().AppFileVersion);

    public static bool PermitSaveToFile()
    {
      // With an evaluation activation nothing can be saved; the user gets a message, and every
      // save entry point here returns early.
      var act = AppController.GetInstance().Activation;

      if (act.IsEvaluation)
        {
        act.ShowMessageNoEvaluationFeature();
        return false;
        }

      return true;
      }

    public static void SaveAll()
    {
      if (!PermitSaveToFile())
        return;

      // Only contexts with changes are saved; Save(true) lets a project that was never saved ask
      // for a file name.
      foreach (var projectContext in ProjectContexts.Where(ct => ct.HaveChanges))
        projectContext.Save(true);
    }

    public static bool CloseAll()
    {
      // Works on a copy because closing hides a context and changes the visible set. The first
      // cancelled close stops the loop and returns false, so the contexts after it stay open.
      foreach (var projectContext in ProjectContexts.ToList())
        if (!projectContext.Close())
          return false;

      return true;
    }

    public void New()
    {
      // A loaded project must close first; if that close is cancelled, New does nothing.
      if (this.Project != null && !this.Close())
        return;

      // The static counter gives each unsaved project its own name, e.g. the third new project is
      // "new 3".
      this.alternativeFileName = $"new {++newcount}";
      this.Project = this.MetaSession.CreateInstance<CMatProject>(this);
      this.Project.Insert();
      
      // A new project starts with one plot holding one layer.
      var plot = this.MetaSession.InsertReferenceInstance<CMatPlot>(this.Project);
      this.MetaSession.InsertReferenceInstance<CMatPlotLayer>(plot);
      this.UndoManager.Reset();  // a new document has no history

      // Show comes first, because Select requires the project to be visible.
      this.Show();
      this.Select();
    }

    public void OpenFromFile(string filePath)
    {
      // The whole open is timed. If the path is already open in some context, that context is
      // selected instead of loading the file a second time.
      using (new BenchmarkExecution(this, $".{nameof(this.OpenFromFile)}({filePath})"))
      {
        // search for open document
        foreach (var projectContext in ProjectContexts)
          if (projectContext.FilePath == filePath)
          {
            projectContext.Select();
            return;
          }

        // The current project is closed before loading; a cancelled close aborts the open.
        if (this.Project != null && !this.Close())
          return;

        using (new ProgressExecution("Progress_DocumentOpen", new[] { filePath }, 0.0, true, false, true))
        {
        // laden und prüfen
        var doc = XDocument.Load(filePath);
          // If evaluation fails, nothing is loaded and this context is left without a project,
          // since the previous one is already closed.
          if (XDocumentEx.Evaluate(doc, filePath, expectedFileFormat))
          {
            // Older files are migrated in the document up to the current version. The returned
            // flag triggers a save at the end, so the migrated form is written back.
            bool updated = CMatFileUpdate.ExecuteAll(ref doc, expectedFileFormat.FileVersion);
            // The format is recorded after migration; HaveChanges compares against it and
            // SaveToFile builds the header from it.
            XDocumentEx.TryReadFFEFormat(doc, out this.fileFormat);

            // load project
          this.Project = this.XmlSession.Deserialize<CMatProject>(doc, this);
          foreach (var covering in this.Project.Coverings) // segments are computed, not loaded
            covering.Compute();
          this.FilePath = filePath;
          RecentDocuments.GetInstance().Add(this.FilePath);

            this.Show();
            this.Select();
          if (updated)
            this.Save();
          }
        }
      }
    }

    /// <summary>
    /// Returns false when the open dialog is cancelled; otherwise opens the chosen path.
    /// </summary>
    public bool OpenFromFile()
    {
      using (new BenchmarkExecution(this, $".{nameof(this.OpenFromFile)}()"))
      {
        string path;
        if (this.UIMediator.OpenFile(AppController.GetInstance().AppName + " Project",
          CMatAppController.GetInstance().AppFileExtension, out path))
        {
          this.OpenFromFile(path);
          return true;
            }

        return false;
      }
    }

    public bool CanSaveToFile(string filePath)
    {
      // Rejects paths under the application's own path; Save then shows a dialog instead of
      // overwriting there.
      return !filePath.StartsWith(AppController.GetInstance().UIMediator.ApplicationPath);
    }

    public void SaveToFile(string fileName)
    {
      if (!PermitSaveToFile())
        return;

      // Checked before writing, so only files that did not exist yet are added to the recent
      // documents list.
      bool exists = File.Exists(fileName);

      this.EnsureProject(false);
      XDocument doc = new XDocument();
      XDocumentEx.WriteXmlDeclaration(doc);
      // The stored format is updated to the same value after writing, so HaveChanges no longer
      // sees a format mismatch.
      XDocumentEx.WriteFFEFormat(doc, expectedFileFormat.TakeOver(this.fileFormat));
      this.XmlSession.Serialize(doc, this.Project);

      // FileMode.Create truncates an existing file before the document is written.
      using (var stream = new FileStream(fileName, FileMode.Create))
        doc.Save(stream);

      this.fileFormat = expectedFileFormat.TakeOver(this.fileFormat);
      this.FilePath = fileName;

      this.UpdateObservers(this.Project, MvcObservableStatus.Refresh);

      if (!exists)
        RecentDocuments.GetInstance().Add(this.FilePath);
    }

    public bool SaveToFile(bool tryexisting=false)
    {
      if (!PermitSaveToFile())
        return false;

      // With tryexisting the known path is reused. Otherwise, or when there is no path, a save
      // dialog asks for one, and cancelling it returns false.
      var path = tryexisting ? this.FilePath : "";
      if (String.IsNullOrEmpty(path))
        if (this.UIMediator.SaveFile(AppController.GetInstance().AppName + " Project",
          CMatAppController.GetInstance().AppFileExtension, out path))
          {
          this.SaveToFile(path);
          return true;
          }
        else
          return false;

      this.SaveToFile(path);
      return true;
    }

    public void Save(bool allownewfile = false)
    {
      if (!PermitSaveToFile())
        return;

      // Without allownewfile, a project with no path throws. A known path is reused unless
      // CanSaveToFile rejects it, in which case a dialog is shown.
      if (!allownewfile && String.IsNullOrEmpty(this.FilePath))
        throw new InvalidOperationException("Unknown Filename!");

      this.SaveToFile(!String.IsNullOrEmpty(this.FilePath) && this.CanSaveToFile(this.FilePath));
    }

    #endregion
    #region Open/Close/Selected

    public void Select(bool dispatch = true)
    {
      if (dispatch)
      {
        // select by dispatcher cause of some unknown mixin-effects
        UIDispatcher.GetInstance().Invoke(() => this.Select(false), false);
        return;
      }

      // Requires a visible project; selecting it unselects every other context, so at most one
      // project stays selected.
      this.EnsureProject();
      
      this.Select(this.Project);
      this.UnSelectElse();
    }

    public void UnSelect()
    {
      this.EnsureProject(true);

      this.UnSelect(this.Project);
    }

    public void Show()
    {
      this.EnsureProject(false);
      // Adds this context to the deploy context first, then announces the project to the
      // observers; Hide removes them in the reverse order.
      this.DeployContext.UpdateObservers(this, MvcObservableStatus.Add);
      this.ProvideObservers(this.Project, MvcObservableStatus.Add);
    }

    public void Hide()
    {
      this.EnsureProject(true);
      this.UpdateObservers(this.Project, MvcObservableStatus.Remove);
      this.DeployContext.UpdateObservers(this, MvcObservableStatus.Remove);
    }

    public bool Close()
    {
      // With changes, the user is asked first. Confirming saves, and a cancelled save dialog keeps
      // the document open; declining discards; cancelling aborts the close. In all other cases the
      // project is hidden and the context cleared.
      if (this.HaveChanges)
      {
        bool isCancel;
        if (this.UIMediator.ConfirmMessage(this.UIMediator.GetResourceString("Label_CmdDocumentSave"),
          String.Format(this.UIMediator.GetResourceString("Message_Document_Save"), this.FileName),
          out isCancel))
        {
          if (!this.SaveToFile(true))
            return false;
        }

        if (isCancel)
          return false;
      }

      this.Hide();
      this.Project = null;
      this.FilePath = "";

      return true;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Throws when no project is loaded, or, with visible true, when it is not in this context's
    /// visible set.
    /// </summary>
    private void EnsureProject(bool visible=true)
    {
      if (this.Project == null)
        throw new InvalidOperationException("No Project is loaded!");

      if (visible)
      {
        if (!this.Visible.Contains(this.Project))
          throw new InvalidOperationException("No Project is visible!");
      }
    }

    /// <summary>
    /// Selects the first other context and returns it, or null when there is none.
    /// </summary>
    private CMatProjectContext SelectFirstElse()
    {
      foreach (CMatProjectContext projectContext in this.ElseProjectContexts)
      {
        projectContext.Select();
        return projectContext;
      }

      return null;
    }

    private void UnSelectElse()
    {
      foreach (CMatProjectContext projectContext in this.ElseProjectContexts)
        projectContext.UnSelect();
    }

    #endregion

    #region Fields and const

    /// <summary>
    /// Read when a file is opened, replaced on each save and compared in HaveChanges.
    /// </summary>
    private AlveFen.Common.Persistence.Xml.XDocumentEx.FFEFormat fileFormat;
    private string alternativeFileName;
    static int newcount;

    /// <summary>
    /// Cached result of HaveChanges and the tick value it was computed at.
    /// </summary>
    private bool haveChanges;
    private ulong lastUpdateObserverTicks;

    #endregion
  }
}
