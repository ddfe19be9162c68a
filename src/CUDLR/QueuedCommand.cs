/*
 * Holds a CommandAttribute together with the string arguments that go with it.
 */
namespace CUDLR
{
	internal struct QueuedCommand
	{
		public CommandAttribute command;

		public string[] args;
	}
}
