// Stand-in for the Runtime Transform Gizmo's undo/redo command interface (CommandUndoRedo).
namespace CommandUndoRedo {
    public partial interface ICommand {
        void Execute();
        void UnExecute();
    }
}
