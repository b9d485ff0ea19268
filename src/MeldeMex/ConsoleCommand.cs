using System;

namespace MeldeMex
{
    /// <summary>
    /// Defines the interface required by a command that can be invoked by the Debug Console.
    /// </summary>
    public abstract class ConsoleCommand
    {
        /// <summary>
        /// The name of the command as it is entered into the debug console.
        /// </summary>
        /// <returns>Command text.</returns>
        public abstract string getName();

        /// <summary>
        /// Text providing start info.
        /// </summary>
        /// <returns></returns>
        public abstract string getHelp();

        /// <summary>
        /// Runs the command and passes it parameters if any are present.
        /// </summary>
        /// <param name="parameters">Parameters the command passed to it.</param>
        /// <param name="output">Output text that is passed back to the console when the command has been run.</param>
        /// <returns>True if the command exists and there as gien.</returns>
        public abstract bool run(string [] parameters, ref string output);
    }
}
