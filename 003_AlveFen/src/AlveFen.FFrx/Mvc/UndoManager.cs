/*
 * Records undo steps in groups and replays them. BeginProcess/EndProcess calls may nest, and every
 * step added before the outermost EndProcess falls into one group. A group with steps goes onto
 * the undo stack, and a new group made outside of replay clears the redo stack. Execute pops one
 * group and runs its steps in reverse order. Steps that callbacks add during replay form a new
 * group on the opposite stack, so undo feeds redo and redo feeds undo. Each UndoStep snapshots the
 * instance's undo-relevant values when it is added, and RestoreValues later writes back the ones
 * that differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Binding;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.MetaData;

namespace AlveFen.FFrx.Mvc
{
    public class UndoManager
    {
        internal readonly MetaSession Session;

        /// <summary>
        /// Only the outermost BeginProcess creates a group and only the matching outermost
        /// EndProcess closes it.
        /// </summary>
        private int processNestingCount;
        private UndoProcess activeProcess;
        private readonly Stack <UndoProcess> undoStack = new Stack<UndoProcess>();
        private readonly Stack <UndoProcess> redoStack = new Stack<UndoProcess>();
        /// <summary>
        /// True sends closed groups to undoStack, and false sends them to redoStack during an undo
        /// replay.
        /// </summary>
        private bool undoSwitch = true;
        private bool executing;

        public UndoManager(MetaSession session)
        {
            Session = session;
        }

        private Stack <UndoProcess> ActiveStack { get { return undoSwitch ? undoStack : redoStack; } }

        public void BeginProcess()
        {
            if (processNestingCount == 0)
                activeProcess = new UndoProcess();

            processNestingCount++;
        }

        public void EndProcess()
        {
            processNestingCount--;

            if (processNestingCount == 0)
            {
                // Groups with no steps are dropped.
                if (activeProcess.Count > 0)
                {
                    // A fresh user change invalidates redo history, but a replay must not clear
                    // it.
                    if (!executing)
                        redoStack.Clear();
                    ActiveStack.Push(activeProcess);
                }

                activeProcess = null;
            }
        }

        public void Reset()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        public void AddUndoStep(UndoStep undoStep)
        {
            BeginProcess();
            try
            {
                // Attaching the manager also takes the value snapshot, so values are captured at
                // the moment the step is added.
                undoStep.SetUndoManager(this);
                activeProcess.Push(undoStep);
            }
            finally
            {
                EndProcess();
            }
        }

        public void AddUndoStep(object instance, UndoCallback callback)
        {
            AddUndoStep(new UndoStep(instance, callback));
        }

        public bool HaveUndo()
        {
            return undoStack.Count > 0;
        }

        public void ExecuteUndo()
        {
            Execute(undoStack);
        }

        public bool HaveRedo()
        {
            return redoStack.Count > 0;
        }

        public void ExecuteRedo()
        {
            Execute(redoStack);
        }

        private void Execute(Stack <UndoProcess> stack)
        {
            // A replay inside an open group would merge its recorded steps into that group, so it
            // is refused.
            if (processNestingCount > 0)
                throw new InvalidOperationException("Execute undo or redo while aktive process is running!");

            if (stack.Count == 0)
                return;

            // Replaying undoStack sets undoSwitch to false, so the recorded steps land on
            // redoStack. Replaying redoStack sets it to true, so they land on undoStack.
            undoSwitch = !ReferenceEquals(stack, undoStack);
            executing = true;

            try
            {
                BeginProcess();
                try
                {
                    // Steps come off in reverse order of addition, so the latest change is undone
                    // first.
                    var process = stack.Pop();
                    while (process.Count > 0)
                        process.Pop().Execute();
                }
                finally
                {
                    EndProcess();
                }
            }
            finally
            {
                // Runs even when a callback throws, so later groups go to the undo stack as
                // normal.
                undoSwitch = true;
                executing = false;
            }
        }

        /// <summary>
        /// A group of steps, executed from the top.
        /// </summary>
        private class UndoProcess : Stack <UndoStep>
        {
        }
    }

    public class UndoStep
    {
        public readonly object Instance;
        private readonly UndoCallback callback;

        private UndoManager undoManager;
        /// <summary>
        /// Holds the snapshot keyed by metadata name and is filled once when the step is attached.
        /// </summary>
        private readonly Dictionary <string, object> values = new Dictionary<string, object>();

        public UndoStep(object instance, UndoCallback callback)
        {
            this.callback = callback;
            Instance = instance;
        }

        public void RestoreValues()
        {
            MetaEntity entity;
            // Types the session does not know are left untouched. Only members that are readable
            // and writable for this instance, with a saved entry, are considered.
            if (undoManager.Session.TryGetEntity(Instance.GetType(), out entity, MetaUsage.Internal))
            {
                foreach (var meta in entity.Objects(MetaUsage.Undo).Where(c => c.CanRead(Instance) && c.CanWrite(Instance)))
                {
                    // Aktualisiere nur falls sich der Wert geänderte hat
                    if (values.ContainsKey(meta.Name) && !Equals(meta.GetValue(Instance), values[meta.Name]))
                        meta.SetValue(Instance, values[meta.Name]);
                }
            }
        }

        public void Execute()
        {
            // The callback receives the step itself, so it can reach Instance and RestoreValues.
            callback(this);
        }

        internal void SetUndoManager(UndoManager undoManager)
        {
            this.undoManager = undoManager;
            SaveValues();
        }

        private void SaveValues()
        {
            MetaEntity entity;
            if (undoManager.Session.TryGetEntity(Instance.GetType(), out entity, MetaUsage.Internal))
            {
                foreach (var meta in entity.Objects(MetaUsage.Undo).Where(c => c.CanRead(Instance) && c.CanWrite(Instance)))
                    values.Add(meta.Name, meta.GetValue(Instance));
            }
        }
    }
}
