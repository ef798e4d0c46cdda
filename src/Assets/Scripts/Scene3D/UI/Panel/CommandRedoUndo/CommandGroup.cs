/*
 * Combines several undoable commands into one ICommand: Execute runs them in list order and
 * UnExecute reverts them in reverse order.
 */
using System.Collections.Generic;

namespace CommandUndoRedo
{
    public class CommandGroup : ICommand
    {
        private List<ICommand> commands = new List<ICommand>();

        public CommandGroup()
        {
        }

        /// <summary>
        /// Copies the given items, whereas Set keeps the caller's own list, so later outside
        /// changes to that list affect the group.
        /// </summary>
        public CommandGroup(List<ICommand> commands)
        {
            this.commands.AddRange(commands);
        }

        public void Set(List<ICommand> commands)
        {
            this.commands = commands;
        }

        public void Add(ICommand command)
        {
            commands.Add(command);
        }

        public void Remove(ICommand command)
        {
            commands.Remove(command);
        }

        public void Clear()
        {
            commands.Clear();
        }

        public void Execute()
        {
            for (int i = 0; i < commands.Count; i++)
            {
                commands[i].Execute();
            }
        }

        public void UnExecute()
        {
            // Reverse order undoes later commands before the earlier ones they were applied on top
            // of.
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                commands[i].UnExecute();
            }
        }
    }
}
