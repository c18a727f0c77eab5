/*
 * Declares a public callback type that takes one managed string and returns nothing.
 */
namespace GTransCLR {
	public delegate void PrintCallbackDelegate(string str);
}
