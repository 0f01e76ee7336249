// Stand-in for the MatriX XMPP library (not the real SDK): the in-band registration form and its events.
using System.Collections.Generic;

namespace Matrix.Xmpp.XData
{
	/// <summary>A data form carried inside another element.</summary>
	public class Data
	{
	}
}

namespace Matrix.Xmpp.Register
{
	public class Register
	{
		private readonly List<object> children = new List<object>();

		public string Username { get; set; }
		public string Password { get; set; }

		internal void Add(object child)
		{
			children.Add(child);
		}

		public void RemoveAll<T>()
		{
			children.RemoveAll(delegate(object c) { return c is T; });
		}
	}

	public class RegisterEventArgs : Matrix.EventArgs
	{
		public RegisterEventArgs(Register register)
		{
			Register = register;
		}

		public Register Register { get; private set; }
	}
}
