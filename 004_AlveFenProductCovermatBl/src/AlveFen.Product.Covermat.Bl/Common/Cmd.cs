using AlveFen.Common.Mvc;

namespace AlveFen.Product.Covermat.Common
{
    /// <summary>
    /// The keys of COVERmat's general commands: the same keys that <see cref="RichCommand"/> names.
    /// </summary>
    public static class Cmd
    {
        /// <summary>
        /// const values are copied into callers at compile time, so a change in RichCommand reaches
        /// them only after those callers are rebuilt.
        /// </summary>
        public const string New = RichCommand.CmdNew;
        public const string Delete = RichCommand.CmdDelete;
        public const string MoveUp = RichCommand.CmdMoveUp;
        public const string MoveDown = RichCommand.CmdMoveDown;
        public const string Undo = RichCommand.CmdUndo;
        public const string Redo = RichCommand.CmdRedo;
        public const string Apply = RichCommand.CmdApply;
        public const string Help = RichCommand.CmdHelp;
        public const string Exit = RichCommand.CmdExit;
    }
}
