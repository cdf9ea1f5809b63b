/*
 * Declares three internal enums: a selection mode, an action kind and a forward or reverse
 * direction.
 */
using System;
using System.Windows.Forms.Layout;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace IPAddressControlLib
{
	internal enum Selection
	{
		None,
		All
	}



	internal enum Action
	{
		None,
		Trim,
		Home,
		End
	}



	internal enum Direction
	{
		Forward,
		Reverse
	}
}
