/*
 * Holds a list of IXUIObject items inside a class instance.
 */
using System.Collections.Generic;
using Game.UI.UICommon;

public class ListIXUIObjectStruct
{
	/// <summary>
	/// Starts empty, but callers can replace it.
	/// </summary>
	public List<IXUIObject> Data = new List<IXUIObject>();
}
