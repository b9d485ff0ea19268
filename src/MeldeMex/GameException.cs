using System;

namespace MeldeMex
{
	// Makes Unity shut down with an error message.
	public class GameException : System.Exception
	{
		public GameException(string description) : base(description)
		{
		}
	}
}
